// Stand-in for the host framework's NITypeFactory: makes and defines types.
namespace NationalInstruments.DataTypes
{
    /// <summary>Makes types. <see cref="PFTypes.Factory"/> is the shared instance.</summary>
    public class NITypeFactory
    {
        public NIType Boolean => PFTypes.Boolean;
        public NIType Int32 => PFTypes.Int32;
        public NIType Int64 => PFTypes.Int64;
        public NIType UInt8 => PFTypes.UInt8;
        public NIType UInt32 => PFTypes.UInt32;
        public NIType UInt64 => PFTypes.UInt64;
        public NIType Double => PFTypes.Double;
        public NIType String => PFTypes.String;
        public NIType Error => PFTypes.Error;

        /// <summary>Starts a cluster; add fields with DefineField, then CreateType.</summary>
        public NIClusterBuilder DefineCluster() => new NIClusterBuilder();

        /// <summary>Starts a class whose values are copied like clusters.</summary>
        public NIClassBuilder DefineClass(string name) => new NIClassBuilder(name, false);

        /// <summary>Starts a class whose values are references.</summary>
        public NIClassBuilder DefineReferenceClass(string name) => new NIClassBuilder(name, true);

        /// <summary>Starts a function (method signature) of the given name.</summary>
        public NIFunctionBuilder DefineFunction(string name) => new NIFunctionBuilder(name);

        /// <summary>A method of the class <paramref name="declaringType"/>, added to it.</summary>
        public NIFunctionBuilder DefineFunction(string name, NIClassBuilder declaringType)
        {
            var method = new NIFunctionBuilder(name) { DeclaringTypeBuilder = declaringType };
            declaringType.AddMethod(method);
            return method;
        }

        /// <summary>An integer of the given sign and size in bits (8, 16, 32 or 64).</summary>
        public NIType MakeInteger(bool signed, short bits)
        {
            switch (bits)
            {
                case 8: return signed ? PFTypes.Int8 : PFTypes.UInt8;
                case 16: return signed ? PFTypes.Int16 : PFTypes.UInt16;
                case 32: return signed ? PFTypes.Int32 : PFTypes.UInt32;
                case 64: return signed ? PFTypes.Int64 : PFTypes.UInt64;
                default: throw new System.ArgumentOutOfRangeException(nameof(bits));
            }
        }

        /// <summary>A signed fixed-point type with <paramref name="left"/> integer and <paramref name="right"/> fractional bits.</summary>
        public NIType MakeSignedFixedPoint(short left, short right) => this.MakeFixedPoint(true, left, right);

        /// <summary>An unsigned fixed-point type with <paramref name="left"/> integer and <paramref name="right"/> fractional bits.</summary>
        public NIType MakeUnsignedFixedPoint(short left, short right) => this.MakeFixedPoint(false, left, right);

        /// <summary>A fixed-point type of the given word length and integer word length.</summary>
        public NIType MakeFixedPointSpecifyWordLength(bool signed, uint wordLength, int integerWordLength)
        {
            return new NIType(new NITypeData
            {
                Kind = NITypeKind.FixedPoint,
                Signed = signed,
                WordLength = (int)wordLength,
                IntegerWordLength = integerWordLength,
            });
        }
    }
}
