// Stand-in for the host framework's DfirTypes: DFIR-specific types (VI refnums, asynchronous channels).
using System.Linq;
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public static class DfirTypes
    {
        /// <summary>A reference to a VI.</summary>
        public static readonly NIType VIRefnum = NITypeExtensions.MakeRefnum("VIRefnum", NIType.Unset);

        /// <summary>A channel wire type carrying <paramref name="elementType"/>, with its flush (enum) type.</summary>
        public static NIType MakeAsyncChannelType(NIType elementType, NIType flushType) =>
            new NIType(new NITypeData { Kind = NITypeKind.Refnum, Name = "AsyncChannel", Inner = elementType, Children = new[] { flushType } });

        public static bool IsAsyncChannelType(this NIType type) => type.IsRefnum() && type.GetName() == "AsyncChannel";

        public static void ReadAsyncChannelCoreTypes(NIType channelType, out NIType elementType, out NIType flushType)
        {
            elementType = channelType.Data.Inner;
            flushType = channelType.Data.Children.FirstOrDefault();
        }
    }
}
