// Stand-in for the host framework's type helpers reached from DFIR code: default values and fixed-size arrays.
using System.Linq;
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public static class DataTypeExtensions
    {
        /// <summary>The default value of the type (see <see cref="DataServices.CreateDefaultValue"/> for the forms).</summary>
        public static object CreateDefaultValue(this NIType type) => DataServices.CreateDefaultValue(type);

        public static bool IsOrContainsFixedSizeArray(this NIType type) => type.IsOrContains(t => t.IsFixedSizeArray());

        /// <summary>The same type with every fixed-size array, at any depth, made of variable size.</summary>
        public static NIType ChangeFixedSizeArrayToVariable(this NIType type) =>
            NITypeExtensions.ReplaceInside(type, t => t.IsFixedSizeArray() ? t.With(d => d.FixedSizes = null) : t);
    }
}
