// Stand-in for the host framework's attribute of an entry point root: the component it enters and its signature.
using NationalInstruments.Compiler;

namespace NationalInstruments.MocCommon.Components.Compiler
{
    public class BuiltComponentEntryPointFunctionAttribute
    {
        public BuiltComponentEntryPointFunctionAttribute(SpecAndQName componentSpecAndQName, CompileSignature compileSignature)
        {
            ComponentSpecAndQName = componentSpecAndQName;
            CompileSignature = compileSignature;
        }

        public SpecAndQName ComponentSpecAndQName { get; }

        public CompileSignature CompileSignature { get; }
    }
}
