// Stand-in for the host framework's TypeCompileSignature: the signature of a compiled type (class, typedef).
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.Linking;

namespace NationalInstruments.Compiler
{
    [Serializable]
    public class TypeCompileSignature : CompileSignature
    {
        [NonSerialized]
        private readonly NIType _type;

        public TypeCompileSignature(NIType type, ExtendedQualifiedName name)
            : base(name, Enumerable.Empty<CompileSignatureParameter>(), Reentrancy.NotReentrant, false, false, ThreadAffinity.Standard,
                false, false, ExecutionPriority.Default, CallingConvention.StdCall)
        {
            _type = type;
        }

        protected TypeCompileSignature(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override NIType SignatureType => _type;

        /// <summary>Whether the signature is of a typedef.</summary>
        public bool IsTypedef() => _type.IsTypedef();

        protected override bool EqualsFields(CompileSignature other) =>
            base.EqualsFields(other) && other is TypeCompileSignature that && _type.Equals(that._type);

        public override int GetHashCode() => base.GetHashCode() ^ _type.GetHashCode();
    }
}
