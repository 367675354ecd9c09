using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.SourceModel;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Base compile handler for native targets.
    /// </summary>
    public abstract class NativeTargetCompileHandler : TargetCompileHandler
    {
        /// <summary>
        /// The type checker used for static property nodes on this target.
        /// </summary>
        public abstract PropertyNodeInstanceTypeChecker PropertyNodeChecker { get; }

        /// <summary>
        /// Keeps the compiler with its native type, so members such as Cache are reached without a
        /// cast.
        /// </summary>
        private readonly NativeTargetCompiler _nativeCompiler;

        protected NativeTargetCompileHandler(NativeTargetCompiler compiler, IScheduledActivityManager scheduledActivityManager)
            : base(compiler, scheduledActivityManager)
        {
            _nativeCompiler = compiler;
        }

        protected NativeTargetCompiler Compiler => _nativeCompiler;
        
        /// <summary>
        /// Predicts the parameter count of the generated LabVIEW generated C API function. This result must always match the end result of <see cref="GenerateParameters"/>.
        /// This method is used during prediction which happens in the UI thread. If there are potentially lengthy parameter count calculations, and your target overrides
        /// this method consider moving all of the work into this method. Otherwise perform the parameter count calculation in the target's override of 
        /// <see cref="GenerateParameters(DfirRoot, out IEnumerable{string}, bool)"/>.
        /// </summary>
        /// <param name="dfirRoot">DFIR root that defines the parameters in the signature.</param>
        /// <returns>The parameter count.</returns>
        protected virtual int PredictParameterCount(DfirRoot dfirRoot)
        {
            // An override of GenerateParameters that changes the parameter count needs a matching
            // override here.
            return CompileSignatureParameterHelper.GetParameters(dfirRoot).Count;
        }

        /// <summary>
        /// Generates the parameters of LabVIEW C API call to this compile signature.
        /// </summary>
        /// <param name="dfirRoot">DFIR of the LabVIEW generated C API function.</param>
        /// <param name="parameterNames">The parameter names that will only be used for debugging purposes.</param>
        /// <param name="forPrediction">Indicates whether this generate is for prediction so targets can generate placeholder values that may have a
        /// negative effect on parallelism if actually compiled into.</param>
        /// <returns>A list of CompileSignatureParameters</returns>
        /// <remarks>Try to avoid lengthy operations in here as this can be used during prediction in the UI thread.</remarks>
        protected virtual IEnumerable<CompileSignatureParameter> GenerateParameters(DfirRoot dfirRoot, out IEnumerable<string> parameterNames, bool forPrediction)
        {
            // Capacity is an upper bound, since hidden data items are skipped below.
            List<CompileSignatureParameter> compileSignatureParameters = new List<CompileSignatureParameter>(dfirRoot.DataItems.Count);
            List<string> names = new List<string>(dfirRoot.DataItems.Count);
            // Hidden items get no parameter. The order here fixes each parameter's position, and
            // names are added in step, so names[i] belongs to parameter i.
            foreach (var dataItem in CompileSignatureParameterHelper.OrderByDirectionThenByCallIndex(dfirRoot.DataItems.Where(p => p.ConnectorPaneConfiguration != DataItemConnectorPaneConfiguration.Hidden)))
            {
                CompileSignatureParameter compileSignatureParameter = CompileSignatureParameterHelper.ConvertToParameter(dataItem);
                compileSignatureParameters.Add(compileSignatureParameter);
                names.Add(dataItem.Name);
            }
            parameterNames = names;
            return compileSignatureParameters;
        }

        /// <summary>
        /// Generates a native compile signature for the input DFIR.
        /// </summary>
        /// <param name="graph">The DfirRoot</param>
        /// <param name="connectorPaneSettings">The connector pane settings.</param>
        /// <param name="parameterFlags">The settings of each connector pane parameter.</param>
        /// <param name="checksum">A checksum over the connector pane settings.</param>
        /// <param name="forPrediction">Whether these signatures are being used for prediction</param>
        /// <returns>A CompileSignature</returns>
        protected NativeCompileSignature GenerateCompileSignature(
            DfirRoot graph, uint connectorPaneSettings, uint[] parameterFlags, int checksum, bool forPrediction, ClassRuntimeNameMapping precomputedMapping)
        {
            // Names come out of the same call, so they stay aligned with the parameters.
            var parameters = GenerateParameters(graph, out IEnumerable<string> names, forPrediction);
            // Built from the graph, the precomputed mapping and the compiler cache.
            var classMapping = NativeCompileSignature.FillClassRuntimeNameMapping(graph, precomputedMapping, Compiler.Cache);
            // Calling convention, thread affinity and priority are the same for every signature
            // built here. Only the output name, reentrancy and inlining come from the graph.
            return new NativeCompileSignature(graph.BuildSpec.OutputName, parameters, graph.Reentrancy, false, false, ThreadAffinity.AnyThread,
                graph.InlineIntoCaller, false, ExecutionPriority.Normal, System.Runtime.InteropServices.CallingConvention.StdCall, connectorPaneSettings, parameterFlags, names,
                checksum, classMapping);
        }

        protected NativeCompileSignature GenerateCompileSignature(DfirRoot graph, uint connectorPaneSettings,
            uint[] parameterSettings, bool forPrediction)
        {
            // Shortcut with checksum 0 and an empty class mapping.
            return GenerateCompileSignature(graph, connectorPaneSettings, parameterSettings, 0, forPrediction, ClassRuntimeNameMapping.Empty);
        }

        /// <summary>
        /// Merges the class runtime name mappings of all signature dependencies into one new
        /// mapping. Signatures are fetched one after another in SignatureDependencies order, and a
        /// signature without a mapping adds nothing.
        /// </summary>
        internal async Task<ClassRuntimeNameMapping> CreateClassRuntimeNameMappingFromDependenciesAsync(DfirRoot targetDfir,
            CompileCancellationToken cancellationToken, ProgressToken progressToken, CompileThreadState compileThreadState)
        {
            var mapping = new ClassRuntimeNameMapping();
            foreach (var sigDependency in targetDfir.SignatureDependencies)
            {
                CompileSignature compileSignatureForDependency = await Compiler.GetCompileSignatureAsync(sigDependency.SpecAndQName, cancellationToken, progressToken, compileThreadState);
                if (compileSignatureForDependency is ISignatureWithClassRuntimeNameMapping signatureWithMapping)
                {
                    mapping.CopyMappingsFrom(signatureWithMapping.SignatureClassRuntimeNameMapping);
                }
            }
            return mapping;
        }
    }

    /// <summary>
    /// Descriptors for native target compiler errors. Each key is looked up in the
    /// NativeTargetErrors resource dictionary, so a key string must match its resource entry.
    /// </summary>
    public static class NativeTargetCompilerErrorMessage
    {
        public const string ResourceDictionaryName = "NativeTargetErrors";

        /// <summary>
        /// Every descriptor below shares the same dictionary name through this helper.
        /// </summary>
        private static MessageDescriptor CreateMessageDescriptor(string messageKey)
        {
            return new MessageDescriptor(ResourceDictionaryName, messageKey);
        }
        
        public static readonly MessageDescriptor UnresolvableOrBrokenDependency =
            CreateMessageDescriptor("UnresolvableOrBrokenDependency");

        public static readonly MessageDescriptor NonnativeMethodCallInCodeProcedure =
            CreateMessageDescriptor("NonnativeMethodCallInCodeProcedure");
            
        public static readonly MessageDescriptor NativeMethodCallPathOnDiagramInCodeProcedure =
            CreateMessageDescriptor("NativeMethodCallPathOnDiagramInCodeProcedure");

        public static readonly MessageDescriptor UnsupportedNativeMethodCallCallbackInCodeProcedure =
            CreateMessageDescriptor("UnsupportedNativeMethodCallCallbackInCodeProcedure");
            
        public static readonly MessageDescriptor UnsupportedMethodCall =
            CreateMessageDescriptor("UnsupportedMethodCall");

        public static readonly MessageDescriptor InputOutputUnsupported =
            CreateMessageDescriptor("InputOutputUnsupported");

        public static readonly MessageDescriptor NonDefaultFullFeatureRuntimeEngine =
            CreateMessageDescriptor("NonDefaultFullFeatureRuntimeEngine");
        
        public static readonly MessageDescriptor HistoryBufferTooLarge =
            CreateMessageDescriptor("HistoryBufferTooLarge");
        
        public static readonly MessageDescriptor UnsupportedNativeMethodCallParameterInCodeProcedure =
            CreateMessageDescriptor("UnsupportedNativeMethodCallParameterInCodeProcedure");
            
        public static readonly MessageDescriptor UnsupportedNodeInCodeProcedure =
            CreateMessageDescriptor("UnsupportedNodeInCodeProcedure");
            
        public static readonly MessageDescriptor UnsupportedTunnelInCodeProcedures =
            CreateMessageDescriptor("UnsupportedTunnelInCodeProcedures");

        public static readonly MessageDescriptor MissingRuntimeName =
            CreateMessageDescriptor("MissingRuntimeName");
    }   
}
