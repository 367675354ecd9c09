// Stand-in for the host framework's NIType: an immutable description of a data type (numerics,
// fixed-point, strings, clusters, arrays, classes, refnums, parameters, functions), compared by value.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NationalInstruments.DataTypes
{
    /// <summary>The kinds of type the stand-in knows.</summary>
    public enum NITypeKind
    {
        Unset, Void, Unknown, Boolean, Int8, Int16, Int32, Int64, UInt8, UInt16, UInt32, UInt64,
        IntPtr, UIntPtr, Single, Double, Extended, ComplexSingle, ComplexDouble, ComplexExtended,
        FixedPoint, ComplexFixedPoint, String, Path, Timestamp, Variant, Array, Cluster, Class,
        Refnum, Enum, Field, Parameter, Function, Occurrence, Pointer,
    }

    /// <summary>A data type. The default value is <see cref="Unset"/>.</summary>
    public struct NIType : IEquatable<NIType>
    {
        private readonly NITypeData _data;

        internal NIType(NITypeData data)
        {
            _data = data;
        }

        /// <summary>No type at all.</summary>
        public static readonly NIType Unset = default(NIType);

        public NITypeKind Kind => _data?.Kind ?? NITypeKind.Unset;

        internal NITypeData Data => _data ?? NITypeData.UnsetData;

        public static bool operator ==(NIType a, NIType b) => a.Equals(b);

        public static bool operator !=(NIType a, NIType b) => !a.Equals(b);

        public bool Equals(NIType other) => NITypeData.AreEqual(_data, other._data, true);

        public override bool Equals(object obj) => obj is NIType other && Equals(other);

        public override int GetHashCode() => _data == null ? 0 : _data.Hash();

        public override string ToString() => _data == null ? "Unset" : _data.Describe();
    }

    /// <summary>The contents of an <see cref="NIType"/>; never changed after it is made.</summary>
    internal sealed class NITypeData
    {
        public static readonly NITypeData UnsetData = new NITypeData { Kind = NITypeKind.Unset };

        public NITypeKind Kind;
        public string Name;                  // field, parameter, class, refnum or typedef name
        public NIType Inner;                 // element type, field/parameter data type, typedef underlying type
        public NIType[] Children = new NIType[0]; // cluster fields, function parameters
        public int Rank;                     // arrays
        public int[] FixedSizes;             // arrays of fixed size (-1 = variable)
        public bool Signed;                  // integers and fixed-point
        public int WordLength;               // fixed-point
        public int IntegerWordLength;        // fixed-point
        public bool OverflowIncluded;        // fixed-point
        public NIParameterPassingRule InputRule, OutputRule; // parameters
        public string[] EnumNames;           // enums
        public NIType BaseType;              // classes
        public bool IsTypedef;               // named (typedef) types wrap their underlying type in Inner
        public KeyValuePair<string, object>[] Attributes = new KeyValuePair<string, object>[0];

        public NITypeData Clone()
        {
            return (NITypeData)MemberwiseClone();
        }

        public static bool AreEqual(NITypeData a, NITypeData b, bool withAttributes)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            a = a ?? UnsetData;
            b = b ?? UnsetData;
            if (a.Kind != b.Kind || a.Name != b.Name || a.Rank != b.Rank || a.Signed != b.Signed ||
                a.WordLength != b.WordLength || a.IntegerWordLength != b.IntegerWordLength ||
                a.OverflowIncluded != b.OverflowIncluded || a.InputRule != b.InputRule ||
                a.OutputRule != b.OutputRule || a.IsTypedef != b.IsTypedef ||
                !a.Inner.Equals(b.Inner) || !a.BaseType.Equals(b.BaseType) ||
                !Same(a.FixedSizes, b.FixedSizes) || !Same(a.EnumNames, b.EnumNames) ||
                a.Children.Length != b.Children.Length)
            {
                return false;
            }
            for (int i = 0; i < a.Children.Length; i++)
            {
                if (!a.Children[i].Equals(b.Children[i]))
                {
                    return false;
                }
            }
            if (withAttributes)
            {
                if (a.Attributes.Length != b.Attributes.Length)
                {
                    return false;
                }
                for (int i = 0; i < a.Attributes.Length; i++)
                {
                    if (a.Attributes[i].Key != b.Attributes[i].Key || !SameValue(a.Attributes[i].Value, b.Attributes[i].Value))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>Attribute values: arrays (a class's methods, events, interfaces) element by element.</summary>
        private static bool SameValue(object a, object b) =>
            Equals(a, b) || (a is NIType[] x && b is NIType[] y && x.SequenceEqual(y));

        private static bool Same<T>(T[] a, T[] b) =>
            (a == null && b == null) || (a != null && b != null && a.SequenceEqual(b));

        public int Hash()
        {
            unchecked
            {
                int h = (int)Kind * 397 ^ (Name?.GetHashCode() ?? 0);
                h = h * 31 + WordLength * 7 + IntegerWordLength + Rank;
                h = h * 31 + Inner.GetHashCode();
                foreach (var child in Children)
                {
                    h = h * 31 + child.GetHashCode();
                }
                return h;
            }
        }

        public string Describe()
        {
            switch (Kind)
            {
                case NITypeKind.FixedPoint:
                case NITypeKind.ComplexFixedPoint:
                    return string.Format("{0}FXP<{1}{2},{3}>", Kind == NITypeKind.ComplexFixedPoint ? "C" : string.Empty,
                        Signed ? "+-" : "+", WordLength, IntegerWordLength);
                case NITypeKind.Array:
                    return string.Format("{0}[{1}]", Inner, FixedSizes == null ? new string(',', Rank - 1) :
                        string.Join(",", FixedSizes.Select(s => s < 0 ? string.Empty : s.ToString())));
                case NITypeKind.Cluster:
                    return (IsTypedef ? Name + ":" : string.Empty) + "{" + string.Join(", ", Children.Select(c => c.ToString())) + "}";
                case NITypeKind.Parameter:
                    return string.Format("{0} {1}", Inner, Name);
                case NITypeKind.Function:
                    return string.Format("{0}({1})", Name, string.Join(", ", Children.Select(c => c.ToString())));
                case NITypeKind.Enum:
                    return string.Format("{0}({1})", Inner, string.Join("|", EnumNames ?? new string[0]));
                case NITypeKind.Class:
                case NITypeKind.Refnum:
                    return string.Format("{0}<{1}>", Kind, Name);
                default:
                    if (IsTypedef)
                    {
                        return Name + ":" + Inner;
                    }
                    return Name != null && Inner.Kind != NITypeKind.Unset ? Inner + " " + Name : Kind.ToString();
            }
        }
    }
}
