using System.ComponentModel.Composition;
using NationalInstruments.Dfir;
using NationalInstruments.NativeTarget.Compiler.Transforms;

namespace NativeTargetExample
{
    /// <summary>
    /// The host's numeric profiler (floating-point arithmetic debugging) as the start runs it: profiling is off,
    /// so no node is profiled and no implementation gets profiling code. The compile handler imports it.
    /// </summary>
    [Export(typeof(INumericProfiler))]
    public sealed class CompileNumericProfiler : INumericProfiler
    {
        public bool IncludedInNumericProfiling(Primitive prim) => false;

        public void UpdateImplementation(AddArrayElementsPrimitive prim, DfirRoot implementation)
        {
        }
    }
}
