/*
 * Decides when an add-array-elements node on a one-dimensional array is replaced by a call to its
 * template, and adapts that template to the node. A node qualifies only when its sum output is
 * overridden, its element or output type is fixed-point, or numeric profiling includes it. Any
 * other node is left for normal compilation.
 */
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.DataTypes.Attributes;
using NationalInstruments.Diagnostics;
using NationalInstruments.Dfir;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Dfir.Transforms;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    public class AddArrayElementsDecomposition : PrimitiveDecomposition<AddArrayElementsPrimitive>
    {
        /// <summary>
        /// Used both when choosing nodes in ShouldDecompose and when adapting the template in
        /// UpdateImplementation.
        /// </summary>
        private INumericProfiler _numericProfiler;

        public AddArrayElementsDecomposition(INumericProfiler numericProfiler)
        {
            _numericProfiler = numericProfiler;
        }

        public override string VITemplateNameString
        {
            get
            {
                return @"node_template_AddArrayElements.gvi";
            }
        }

        protected override bool IsDecomposable(AddArrayElementsPrimitive prim)
        {
            return prim.NumericArrayTerminal.DataType.GetRank() == 1 && ShouldDecompose(prim);
        }

        protected bool ShouldDecompose(AddArrayElementsPrimitive prim)
        {
            var inputData = prim.NumericArrayTerminal;
            var sumData = prim.SumTerminal;

            var elementType = inputData.DataType.GetElementTypeUsingEphemeral();
            var outputType = sumData.DataType;

            return sumData.IsOverridden() ||
                outputType.IsAnyFixedPoint() ||
                elementType.IsAnyFixedPoint() ||
                _numericProfiler.IncludedInNumericProfiling(prim);
        }

        /// <summary>
        /// Always true, so IsValidState never reaches its invalid-signature error path for this
        /// node.
        /// </summary>
        protected override bool IsValidSignature(AddArrayElementsPrimitive prim, ICompilerSupportForVITemplate compilerSupport)
        {
            return true;
        }

        public override DfirRoot UpdateImplementation(AddArrayElementsPrimitive prim, DfirRoot implementation)
        {
            // The element-sum helper adapts the template first, and the profiler then makes its
            // own changes to the same root.
            ArrayElementsOperationDecompositionHelper.UpdateAddElementsImplementation(prim, implementation);
            _numericProfiler.UpdateImplementation(prim, implementation);
            return implementation;
        }
    }
}
