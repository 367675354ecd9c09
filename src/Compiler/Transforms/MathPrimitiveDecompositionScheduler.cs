using System;
using System.Collections.Generic;
using NationalInstruments.Compiler;
using NationalInstruments.Dfir;
using NationalInstruments.Dfir.Transforms;
using NationalInstruments.NativeTarget.Compiler.Dfir;
using System.Threading.Tasks;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// Helper class for decomposing certain primitives.
    /// </summary>
    public static class MathPrimitiveDecompositionScheduler
    {
        /// <summary>
        /// Schedules complex-related node decomposition.
        /// </summary>
        /// <param name="buildSpec">Build spec to be used in node decompositions</param>
        /// <param name="templateRepository">Repository of templates to be consulted</param>
        /// <param name="numericProfiler">Numeric profiler injected into decompositions</param>
        /// <returns> Collection of decompositions to perform. </returns>
        public static IEnumerable<IDfirTransformBase> DecomposeAll(BuildSpec buildSpec, ITemplateRepository templateRepository, INumericProfiler numericProfiler)
        {
            // The order of this list is the order in which the transforms run.
            // TrigWordLengthLimitRelaxation is placed before the trig template decompositions, and
            // AddArrayElements is listed twice, once for each of its decompositions.
            var mathDecompositions = new IDfirTransformBase[] 
            {
                new SquareRootDecomposition(),
                new ComplexAbsoluteValueTransform(),
                TrigWordLengthLimitRelaxation.Create(),
                new NodeDecompositionUsingVITemplate<PolarToComplexPrimitive>(new PolarToComplexDecomposition(), buildSpec, templateRepository),
                new NodeDecompositionUsingVITemplate<PolarToReOrImPrimitive>(new PolarToRealImaginaryDecomposition(), buildSpec, templateRepository),
                new NodeDecompositionUsingVITemplate<SinePrimitive>(new SineDecomposition(), buildSpec, templateRepository),
                new NodeDecompositionUsingVITemplate<CosinePrimitive>(new CosineDecomposition(), buildSpec, templateRepository),
                new SineCosineDecomposition(),
                new NodeDecompositionUsingVITemplate<InverseTangent2InputPrimitive>(new InverseTangent2InputDecomposition(), buildSpec, templateRepository),
                new NodeDecompositionUsingVITemplate<ComplexToPolarPrimitive>(new ComplexToPolarDecomposition(), buildSpec, templateRepository),
                new NodeDecompositionUsingVITemplate<ReOrImToPolarPrimitive>(new RealImaginaryToPolarDecomposition(), buildSpec, templateRepository),
                new NodeDecompositionUsingVITemplate<AddArrayElementsPrimitive>(new AddArrayElementsDecomposition(numericProfiler), buildSpec, templateRepository),
                new NodeDecompositionUsingVITemplate<AddArrayElementsPrimitive>(new AddArrayElementsMultipleDimensionsDecomposition(numericProfiler), buildSpec, templateRepository),
                new NodeDecompositionUsingVITemplate<Search1DArrayPrimitive>(new Search1DArrayForComplexFixedPoint(), buildSpec, templateRepository),
            };

            foreach (var decomposition in mathDecompositions)
            {
                // Every decomposition is followed at once by semantic analysis, so errors are
                // reported against the decomposition that caused them.
                yield return decomposition;
                // Template decompositions report the decomposed VI name; others use their class
                // name.
                string decompositionName = (decomposition is INodeDecompositionUsingVITemplate)
                    ? (decomposition as INodeDecompositionUsingVITemplate).DecompositionName            // Name of the decomposed VI, even if it is a nested transform
                    : decomposition.GetType().Name;

                yield return new TransformSemanticAnalysisPerformingTransform(false, decompositionName);
            }
        }

        /// <summary>
        /// Tries to decompose a given node into other nodes.
        /// </summary>
        /// <typeparam name="T">Type of given node</typeparam>
        /// <param name="prim">Node to be decomposed</param>
        /// <param name="instance">VI Template decomposition to run on target type</param>
        /// <param name="compilerSupport">Support for reading in the VI template</param>
        /// <returns>The nodes created by the decomposition.</returns>
        public static async Task<IEnumerable<Node>> DecomposeAsync<T>(T prim, IVITemplateInstance<T> instance, ICompilerSupportForVITemplate compilerSupport) where T : Node
        {
            // A constructor never returns null, so the check below never throws.
            var decomposition = new NodeDecompositionUsingVITemplate<T>(instance, compilerSupport);
            if (decomposition == null)
            {
                throw new ArgumentNullException("prim");
            }
            
            return await decomposition.DecomposeAsync(prim);
        }
    }
}
