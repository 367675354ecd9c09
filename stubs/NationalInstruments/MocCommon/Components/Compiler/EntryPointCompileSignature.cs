// Stand-in for the host framework's signature of a built component's entry point: no parameters; the hash of its
// arguments, its version and whether it returns nothing tell entry points apart.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using NationalInstruments.Compiler;
using NationalInstruments.Dfir;
using NationalInstruments.Linking;

namespace NationalInstruments.MocCommon.Components.Compiler
{
    [Serializable]
    public class EntryPointCompileSignature : CompileSignature
    {
        public EntryPointCompileSignature(ExtendedQualifiedName name, Reentrancy reentrancy, int argumentsHashCode, Version entryPointVersion, bool isVoidReturn)
            : base(name, Enumerable.Empty<CompileSignatureParameter>(), reentrancy, false, false, ThreadAffinity.AnyThread, false, false,
                ExecutionPriority.Normal, CallingConvention.Cdecl)
        {
            ArgumentsHashCode = argumentsHashCode;
            EntryPointVersion = entryPointVersion;
            IsVoidReturn = isVoidReturn;
        }

        public int ArgumentsHashCode { get; }

        public Version EntryPointVersion { get; }

        public bool IsVoidReturn { get; }

        protected override bool EqualsFields(CompileSignature other) =>
            base.EqualsFields(other) && other is EntryPointCompileSignature that && ArgumentsHashCode == that.ArgumentsHashCode
            && Equals(EntryPointVersion, that.EntryPointVersion) && IsVoidReturn == that.IsVoidReturn;

        public override int GetHashCode() => base.GetHashCode() ^ ArgumentsHashCode;
    }
}
