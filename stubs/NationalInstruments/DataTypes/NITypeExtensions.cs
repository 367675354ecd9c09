// Stand-in for the host framework's NIType queries and derivations (extension methods).
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.DataTypes
{
    public static class NITypeExtensions
    {
        internal static NIType With(this NIType type, Action<NITypeData> change)
        {
            var data = type.Data.Clone();
            change(data);
            return new NIType(data);
        }

        internal static NIType MakeField(NIType type, string name) =>
            new NIType(new NITypeData { Kind = NITypeKind.Field, Name = name, Inner = type });

        internal static NIType MakeRefnum(string name, NIType referenced) =>
            new NIType(new NITypeData { Kind = NITypeKind.Refnum, Name = name, Inner = referenced });

        /// <summary>A pointer to data of <paramref name="type"/>.</summary>
        public static NIType MakePointer(this NIType type) =>
            new NIType(new NITypeData { Kind = NITypeKind.Pointer, Inner = type });

        /// <summary>A named (typedef) type over <paramref name="type"/>.</summary>
        public static NIType MakeTypedef(this NIType type, string name) =>
            type.With(d => { d.Name = name; d.IsTypedef = true; });

        /// <summary>A named (typedef) type over <paramref name="type"/>, defined in component <paramref name="componentName"/>.</summary>
        public static NIType MakeTypedef(this NIType type, string name, string componentName) =>
            type.MakeTypedef(name).WithAttribute("Component", componentName);

        /// <summary>An enumeration over an unsigned integer type with the given names.</summary>
        public static NIType MakeEnumeration(this NIType integerType, params string[] names) =>
            new NIType(new NITypeData { Kind = NITypeKind.Enum, Inner = integerType, EnumNames = names });

        /// <summary>The type a typedef names (a typedef's own name and attributes dropped); any other type is returned as it is.</summary>
        public static NIType GetUnderlyingType(this NIType type) =>
            type.IsTypedef() ? type.With(d => { d.IsTypedef = false; d.Name = null; d.Attributes = new KeyValuePair<string, object>[0]; }) : type;

        /// <summary>The qualified name of the definition of a typedef, class or member function, else null.</summary>
        public static Core.QualifiedName GetTypeDefinitionQualifiedName(this NIType type) =>
            (type.IsTypedef() || type.IsClass() || type.IsFunction()) && type.GetName() != null ? Core.QualifiedName.Parse(type.GetName()) : null;

        /// <summary>The component that defines a typedef or class; "" when the type does not say.</summary>
        public static string GetDefiningComponentName(this NIType type) => type.GetAttributeValue("Component").Value as string ?? string.Empty;

        /// <summary>The same type with attribute <paramref name="key"/> set to <paramref name="value"/>.</summary>
        public static NIType WithAttribute(this NIType type, string key, object value) =>
            type.With(d => d.Attributes = d.Attributes.Where(a => a.Key != key).Concat(new[] { new KeyValuePair<string, object>(key, value) }).OrderBy(a => a.Key).ToArray());

        /// <summary>True when the type is or holds a refnum (a reference to data held elsewhere).</summary>
        public static bool IsOrContainsReferenceType(this NIType type) => type.IsOrContains(t => t.IsRefnum());

        /// <summary>The type with each typedef in it (itself included) replaced by <paramref name="replace"/>'s answer.</summary>
        public static NIType ReplaceTypeDefinitionType(this NIType type, Func<NIType, NIType> replace)
        {
            if (type.IsUnset())
            {
                return type;
            }
            var rebuilt = type.With(d =>
            {
                d.Inner = d.Inner.ReplaceTypeDefinitionType(replace);
                d.Children = d.Children.Select(c => c.ReplaceTypeDefinitionType(replace)).ToArray();
            });
            return rebuilt.IsTypedef() ? replace(rebuilt) : rebuilt;
        }

        /// <summary>The value of attribute <paramref name="key"/>, or null.</summary>
        public static NIAttribute GetAttributeValue(this NIType type, string key) => new NIAttribute(key, type.Data.Attributes.FirstOrDefault(a => a.Key == key).Value);

        /// <summary>The attribute <paramref name="key"/> of the type, or null when the type has none of that name.</summary>
        public static NIAttribute? TryGetAttributeValue(this NIType type, string key) =>
            type.Data.Attributes.Any(a => a.Key == key) ? type.GetAttributeValue(key) : (NIAttribute?)null;

        #region Kinds

        public static bool IsUnset(this NIType type) => type.Kind == NITypeKind.Unset;
        public static bool IsVoid(this NIType type) => type.Kind == NITypeKind.Void;
        public static bool IsBoolean(this NIType type) => type.Kind == NITypeKind.Boolean;
        public static bool IsString(this NIType type) => type.Kind == NITypeKind.String;
        public static bool IsPath(this NIType type) => type.Kind == NITypeKind.Path;
        public static bool IsTimestamp(this NIType type) => type.Kind == NITypeKind.Timestamp;
        public static bool IsVariant(this NIType type) => type.Kind == NITypeKind.Variant;
        public static bool IsCluster(this NIType type) => type.Kind == NITypeKind.Cluster;
        public static bool IsArray(this NIType type) => type.Kind == NITypeKind.Array;
        public static bool IsClass(this NIType type) => type.Kind == NITypeKind.Class;
        public static bool IsRefnum(this NIType type) => type.Kind == NITypeKind.Refnum;
        public static bool IsEnumeration(this NIType type) => type.Kind == NITypeKind.Enum;
        public static bool IsParameter(this NIType type) => type.Kind == NITypeKind.Parameter;
        public static bool IsFunction(this NIType type) => type.Kind == NITypeKind.Function;
        public static bool IsOccurrence(this NIType type) => type.Kind == NITypeKind.Occurrence;
        public static bool IsGenericRefnum(this NIType type) => type.IsRefnum() && type.GetName() == "GenericRefnum";
        public static bool IsQueue(this NIType type) => type.IsRefnum() && type.GetName() == "Queue";
        public static bool IsNotifier(this NIType type) => type.IsRefnum() && type.GetName() == "Notifier";
        public static bool IsDataValueReference(this NIType type) => type.IsRefnum() && type.GetName() == "DataValueReference";
        public static bool IsExternalDataValueReference(this NIType type) => type.IsRefnum() && type.GetName() == "ExternalDataValueReference";
        public static bool IsVIRefnum(this NIType type) => type.IsRefnum() && type.GetName() == "VIRefnum";
        public static bool IsTypedef(this NIType type) => type.Data.IsTypedef;
        public static bool IsIntPtr(this NIType type) => type.Kind == NITypeKind.IntPtr;
        public static bool IsUIntPtr(this NIType type) => type.Kind == NITypeKind.UIntPtr;
        public static bool IsError(this NIType type) => type.Equals(PFTypes.Error);
        public static bool IsWaveform(this NIType type) => type.IsTypedef() && type.GetName() != null && type.GetName().StartsWith("Waveform", StringComparison.Ordinal);

        public static bool IsInteger(this NIType type) => type.Kind >= NITypeKind.Int8 && type.Kind <= NITypeKind.UInt64;

        public static bool IsRealFloatingPoint(this NIType type) =>
            type.Kind == NITypeKind.Single || type.Kind == NITypeKind.Double || type.Kind == NITypeKind.Extended;

        public static bool IsComplex(this NIType type) =>
            type.Kind == NITypeKind.ComplexSingle || type.Kind == NITypeKind.ComplexDouble ||
            type.Kind == NITypeKind.ComplexExtended || type.Kind == NITypeKind.ComplexFixedPoint;

        public static bool IsNumeric(this NIType type) =>
            type.IsInteger() || type.IsRealFloatingPoint() || type.IsComplex() || type.IsAnyFixedPoint();

        public static bool IsAnyRealFixedPoint(this NIType type) => type.Kind == NITypeKind.FixedPoint;
        public static bool IsAnyComplexFixedPoint(this NIType type) => type.Kind == NITypeKind.ComplexFixedPoint;
        public static bool IsAnyFixedPoint(this NIType type) => type.IsAnyRealFixedPoint() || type.IsAnyComplexFixedPoint();

        /// <summary>Signed integers, signed fixed-point and floating point numbers.</summary>
        public static bool IsSigned(this NIType type) => type.Data.Signed;

        /// <summary>Unsigned integers and unsigned fixed-point numbers.</summary>
        public static bool IsUnsigned(this NIType type) => (type.IsInteger() || type.IsAnyFixedPoint()) && !type.Data.Signed;

        /// <summary>True when the type or any type inside it (fields, elements, parameters) matches.</summary>
        public static bool IsOrContains(this NIType type, Func<NIType, bool> predicate)
        {
            if (type.IsUnset())
            {
                return false;
            }
            if (predicate(type))
            {
                return true;
            }
            var data = type.Data;
            return data.Inner.IsOrContains(predicate) || data.Children.Any(c => c.IsOrContains(predicate));
        }

        #endregion

        #region Names, fields, parameters

        /// <summary>The name of a field, parameter, function, class, refnum or typedef.</summary>
        public static string GetName(this NIType type) => type.Data.Name;

        /// <summary>The data type of a field or parameter; any other type is its own data type.</summary>
        public static NIType GetDataType(this NIType type) =>
            type.Kind == NITypeKind.Field || type.Kind == NITypeKind.Parameter ? type.Data.Inner : type;

        public static IEnumerable<NIType> GetFields(this NIType type) =>
            type.IsCluster() || type.IsClass() ? type.Data.Children : Enumerable.Empty<NIType>();

        public static IList<NIType> GetParameters(this NIType type) =>
            type.IsFunction() ? type.Data.Children : new NIType[0];

        /// <summary>The name a user gave the field, parameter or type.</summary>
        public static string GetUserDefinedName(this NIType type) => type.GetName();

        public static bool IsInputOnlyParameter(this NIType type) => type.IsInputParameter() && !type.IsOutputParameter();

        public static bool IsOutputOnlyParameter(this NIType type) => type.IsOutputParameter() && !type.IsInputParameter();

        public static NIParameterPassingRule GetInputParameterPassingRule(this NIType type) => type.Data.InputRule;

        public static NIParameterPassingRule GetOutputParameterPassingRule(this NIType type) => type.Data.OutputRule;

        public static bool IsInputParameter(this NIType type) => type.IsParameter() && type.Data.InputRule != NIParameterPassingRule.Unspecified && type.Data.InputRule != NIParameterPassingRule.NotAllowed;

        public static bool IsOutputParameter(this NIType type) => type.IsParameter() && type.Data.OutputRule != NIParameterPassingRule.Unspecified && type.Data.OutputRule != NIParameterPassingRule.NotAllowed;

        /// <summary>Starts a parameter of this data type.</summary>
        public static NIParameterBuilder DefineParameter(this NIType type, string name) => new NIParameterBuilder(type, name);

        public static IEnumerable<string> GetEnumerationNames(this NIType type) => type.Data.EnumNames ?? Enumerable.Empty<string>();

        /// <summary>The element type of an array or a refnum.</summary>
        public static NIType GetElementType(this NIType type) => type.IsArray() || type.IsRefnum() ? type.Data.Inner : NIType.Unset;

        /// <summary>The element type of an array (the stand-in keeps no separate ephemeral form).</summary>
        public static NIType GetElementTypeUsingEphemeral(this NIType type) => type.GetElementType();

        /// <summary>The type a class derives from.</summary>
        public static NIType GetBaseType(this NIType type) => type.Data.BaseType;

        /// <summary>Whether values of the type are copied (everything but refnums and reference classes).</summary>
        public static bool IsValueType(this NIType type) =>
            !type.IsRefnum() && !type.IsUnset() && !type.IsVoid() && !(type.GetAttributeValue("ReferenceClass").Value as bool? ?? false);

        /// <summary>A cluster holding the fields of a class, in order.</summary>
        public static NIType CreateClusterFromClassFields(this NIType type) =>
            new NIType(new NITypeData { Kind = NITypeKind.Cluster, Children = type.Data.Children });

        #endregion

        #region Arrays

        public static NIType MakeArray(this NIType element, int rank) =>
            new NIType(new NITypeData { Kind = NITypeKind.Array, Inner = element, Rank = rank });

        /// <summary>A one-dimensional array of fixed size.</summary>
        public static NIType MakeFixedSizeArray(this NIType element, int size) =>
            new NIType(new NITypeData { Kind = NITypeKind.Array, Inner = element, Rank = 1, FixedSizes = new[] { size } });

        public static int GetRank(this NIType type) => type.IsArray() ? type.Data.Rank : 0;

        public static bool IsFixedSizeArray(this NIType type) =>
            type.IsArray() && type.Data.FixedSizes != null && type.Data.FixedSizes.Any(s => s >= 0);

        #endregion

        #region Fixed-point and numeric sizes

        /// <summary>A fixed-point type with <paramref name="left"/> integer bits and <paramref name="right"/> fractional bits.</summary>
        public static NIType MakeFixedPoint(this NITypeFactory factory, bool signed, short left, short right) =>
            factory.MakeFixedPointSpecifyWordLength(signed, (uint)(left + right), left);

        /// <summary>A fixed-point type of the given word and integer word length, keeping this type's overflow bit.</summary>
        public static NIType MakeFixedPointSpecifyWordLength(this NIType type, NITypeFactory factory, bool signed, uint wordLength, int integerWordLength)
        {
            var result = factory.MakeFixedPointSpecifyWordLength(signed, wordLength, integerWordLength);
            return type.Data.OverflowIncluded ? PFTypes.SetOverflowIncluded(result) : result;
        }

        /// <summary>Size in bits of numbers (word length for fixed-point); 0 for other types.</summary>
        public static short GetSizeOfTypeInBits(this NIType type)
        {
            switch (type.Kind)
            {
                case NITypeKind.Boolean:
                case NITypeKind.Int8:
                case NITypeKind.UInt8: return 8;
                case NITypeKind.Int16:
                case NITypeKind.UInt16: return 16;
                case NITypeKind.Int32:
                case NITypeKind.UInt32:
                case NITypeKind.Single: return 32;
                case NITypeKind.Int64:
                case NITypeKind.UInt64:
                case NITypeKind.IntPtr:
                case NITypeKind.UIntPtr:
                case NITypeKind.Double:
                case NITypeKind.ComplexSingle: return 64;
                case NITypeKind.Extended:
                case NITypeKind.ComplexDouble:
                case NITypeKind.Timestamp: return 128;
                case NITypeKind.FixedPoint:
                case NITypeKind.ComplexFixedPoint: return (short)type.Data.WordLength;
                default: return 0;
            }
        }

        /// <summary>Integer bits: the integer word length of fixed-point, the size of integers.</summary>
        public static short GetLeft(this NIType type) =>
            type.IsAnyFixedPoint() ? (short)type.Data.IntegerWordLength : type.IsInteger() ? type.GetSizeOfTypeInBits() : (short)0;

        /// <summary>Fractional bits: word length less integer word length (0 for integers).</summary>
        public static short GetRight(this NIType type) =>
            type.IsAnyFixedPoint() ? (short)(type.Data.WordLength - type.Data.IntegerWordLength) : (short)0;

        public static short GetNumberOfIntegerBits(this NIType type) => type.GetLeft();

        public static short GetNumberOfFractionalBits(this NIType type) => type.GetRight();

        /// <summary>The same fixed-point type without the overflow status bit.</summary>
        public static NIType ClearOverflowAllocated(this NIType type) => type.With(d => d.OverflowIncluded = false);

        /// <summary>An unsigned fixed-point type becomes signed with one more bit; others stay as they are.</summary>
        public static NIType PromoteToSignedFixedPoint(this NIType type) => FixedPointHelperFunctions.PromoteToSignedFixedPoint(type);

        /// <summary>Equal apart from the overflow bit and attributes.</summary>
        public static bool EqualsWithoutModifiers(this NIType type, NIType other) =>
            NITypeData.AreEqual(type.ClearOverflowAllocated().Data, other.ClearOverflowAllocated().Data, false);

        /// <summary>Complex numbers give their real component type.</summary>
        public static NIType DemoteComplexToReal(this NIType type)
        {
            switch (type.Kind)
            {
                case NITypeKind.ComplexSingle: return PFTypes.Single;
                case NITypeKind.ComplexDouble: return PFTypes.Double;
                case NITypeKind.ComplexExtended: return type.With(d => d.Kind = NITypeKind.Extended);
                case NITypeKind.ComplexFixedPoint: return type.With(d => d.Kind = NITypeKind.FixedPoint);
                default: return type;
            }
        }

        /// <summary>The complex type whose components are this real type.</summary>
        public static NIType PromoteRealToComplex(this NIType type)
        {
            switch (type.Kind)
            {
                case NITypeKind.Single: return PFTypes.ComplexSingle;
                case NITypeKind.Double: return PFTypes.ComplexDouble;
                case NITypeKind.FixedPoint: return type.With(d => d.Kind = NITypeKind.ComplexFixedPoint);
                default: return type;
            }
        }

        /// <summary>The smallest step of a fixed-point type (1 for integers).</summary>
        public static double Delta(this NIType type) => Math.Pow(2, -type.GetRight());

        /// <summary>The largest value of a fixed-point or integer type.</summary>
        public static double RangeMax(this NIType type) =>
            Math.Pow(2, type.IsSigned() ? type.GetLeft() - 1 : type.GetLeft()) - type.Delta();

        /// <summary>The smallest value of a fixed-point or integer type.</summary>
        public static double RangeMin(this NIType type) => type.IsSigned() ? -Math.Pow(2, type.GetLeft() - 1) : 0;

        #endregion

        /// <summary>Applies <paramref name="replace"/> to the type, or, when that changes nothing, to the types inside it.</summary>
        public static NIType ReplaceInside(NIType type, Func<NIType, NIType> replace)
        {
            if (type.IsUnset())
            {
                return type;
            }
            var replaced = replace(type);
            if (replaced != type)
            {
                return replaced;
            }
            var data = type.Data;
            var inner = ReplaceInside(data.Inner, replace);
            var children = data.Children.Select(c => ReplaceInside(c, replace)).ToArray();
            if (inner == data.Inner && children.SequenceEqual(data.Children))
            {
                return type;
            }
            return type.With(d =>
            {
                d.Inner = inner;
                d.Children = children;
            });
        }
    }
}
