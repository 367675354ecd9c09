// Stand-in for the host framework's PFTypes: the well-known types and a few type helpers.
using System.Linq;

namespace NationalInstruments.DataTypes
{
    public static class PFTypes
    {
        private static NIType Make(NITypeKind kind, bool signed = false) => new NIType(new NITypeData { Kind = kind, Signed = signed });

        public static readonly NITypeFactory Factory = new NITypeFactory();

        public static readonly NIType Void = Make(NITypeKind.Void);
        public static readonly NIType Unknown = Make(NITypeKind.Unknown);
        public static readonly NIType Boolean = Make(NITypeKind.Boolean);
        public static readonly NIType Int8 = Make(NITypeKind.Int8, true);
        public static readonly NIType Int16 = Make(NITypeKind.Int16, true);
        public static readonly NIType Int32 = Make(NITypeKind.Int32, true);
        public static readonly NIType Int64 = Make(NITypeKind.Int64, true);
        public static readonly NIType UInt8 = Make(NITypeKind.UInt8);
        public static readonly NIType UInt16 = Make(NITypeKind.UInt16);
        public static readonly NIType UInt32 = Make(NITypeKind.UInt32);
        public static readonly NIType UInt64 = Make(NITypeKind.UInt64);
        public static readonly NIType IntPtr = Make(NITypeKind.IntPtr, true);
        public static readonly NIType Single = Make(NITypeKind.Single, true);
        public static readonly NIType Double = Make(NITypeKind.Double, true);
        public static readonly NIType Extended = Make(NITypeKind.Extended, true);
        public static readonly NIType ComplexSingle = Make(NITypeKind.ComplexSingle, true);
        public static readonly NIType ComplexDouble = Make(NITypeKind.ComplexDouble, true);
        public static readonly NIType String = Make(NITypeKind.String);
        public static readonly NIType Path = Make(NITypeKind.Path);
        public static readonly NIType Timestamp = Make(NITypeKind.Timestamp);
        public static readonly NIType Variant = Make(NITypeKind.Variant);
        public static readonly NIType Occurrence = Make(NITypeKind.Occurrence);

        /// <summary>The digital table: transitions and data.</summary>
        public static readonly NIType DigitalTable = Factory.DefineCluster()
            .DefineField(UInt32.MakeArray(1), "transitions").DefineField(UInt8.MakeArray(2), "data")
            .CreateType().MakeTypedef("DigitalTable");

        /// <summary>The attribute naming the provider of the keywords of a type.</summary>
        public const string TypeKeywordProviderAttributeName = "NI.TypeKeywordProvider";

        /// <summary>Names the provider of the type's keywords on the type being built.</summary>
        public static void AddTypeKeywordProviderAttribute(NIAttributedBaseBuilder builder, string provider) =>
            builder.AddAttribute(TypeKeywordProviderAttributeName, provider, true);
        public static readonly NIType StringArray1D = String.MakeArray(1);
        public static readonly NIType VariantArray1D = Variant.MakeArray(1);

        /// <summary>The error cluster: status, code, source.</summary>
        public static readonly NIType Error = Factory.DefineCluster()
            .DefineField(Boolean, "status").DefineField(Int32, "code").DefineField(String, "source")
            .CreateType().MakeTypedef("error");

        /// <summary>A generic refnum (no referenced type).</summary>
        public static readonly NIType GenericRefnum = NITypeExtensions.MakeRefnum("GenericRefnum", NIType.Unset);

        /// <summary>Complex numbers give their real component type; any other type is returned as it is.</summary>
        public static NIType DemoteComplexToReal(NIType type) => type.DemoteComplexToReal();

        /// <summary>Whether a fixed-point type carries an overflow status bit.</summary>
        public static bool IsOverflowIncluded(NIType type) => type.Data.OverflowIncluded;

        /// <summary>The same fixed-point type carrying an overflow status bit.</summary>
        public static NIType SetOverflowIncluded(NIType type) => type.With(d => d.OverflowIncluded = true);

        /// <summary>A class a user defined: any class but GObject, the root of all classes.</summary>
        public static bool IsUserDefinedClass(NIType type) => type.IsClass() && type.GetName() != NITypeQueryExtensions.GObjectClassName && !type.HasRefnumAttribute();

        public static NIType MakeQueue(NIType element) => NITypeExtensions.MakeRefnum("Queue", element);

        public static NIType MakeNotifier(NIType element) => NITypeExtensions.MakeRefnum("Notifier", element);

        public static NIType MakeDataValueReference(NIType element) => NITypeExtensions.MakeRefnum("DataValueReference", element);

        public static NIType MakeExternalDataValueReference(NIType element) => NITypeExtensions.MakeRefnum("ExternalDataValueReference", element);
    }
}
