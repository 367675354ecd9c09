using NationalInstruments.Dfir;
using System;
using NationalInstruments.Restricted;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// Interface used for performing Floating-point Arithmetic Debugging.
    /// </summary>
    public interface INumericProfiler
    {
        /// <summary>
        /// Update the dfir root of a an Add Array Elements primitive.
        /// </summary>
        void UpdateImplementation(AddArrayElementsPrimitive prim, DfirRoot implementation);

        /// <summary>
        /// Indicates if a given primitive should be checked during numeric profiling.
        /// </summary>
        bool IncludedInNumericProfiling(Primitive prim);
    }

}
