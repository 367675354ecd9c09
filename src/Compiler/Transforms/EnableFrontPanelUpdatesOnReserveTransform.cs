using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.NativeTarget.Compiler.Dfir;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// Transform that enables FP Updates in the Static Reserve procedure if
    /// the VI has control read/write nodes
    /// </summary>
    internal class EnableFrontPanelUpdatesOnReserveTransform : IAsyncDfirTransform
    {
        /// <summary>
        /// Executes the transform.
        /// </summary>
        /// <param name="dfirRoot">The root node to transform.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public Task ExecuteAsync(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            // The reserve frame is created only when the VI needs panel updates. Otherwise the
            // diagram is left unchanged.
            if (EnableFrontPanelUpdatesExtensions.DoesRequireFrontPanelUpdates(dfirRoot))
            {
                var reserveProcFrame = CodeProcedureFactory.CreateFrame(dfirRoot.BlockDiagram, CodeProcedure.Reserve);
                GenerateReserveProcCodeToSetupDataspaceFlagsForFrontPanelUpdates(reserveProcFrame.Diagram);
            }
            return Core.AsyncHelpers.CompletedTask;
        }

        private static void GenerateReserveProcCodeToSetupDataspaceFlagsForFrontPanelUpdates(Diagram diagram)
        {
            //Create a method info 
            var methodBuilder = new NativeMethodTypeBuilder(
                "LabVIEW",
                "NCGEnableFrontPanelUpdatesForVI",
                System.Runtime.InteropServices.CallingConvention.Cdecl,
                false,
                NativeMethodThreadingRestriction.TargetedNativeThreadGroupOnly,
                string.Empty,
                string.Empty,
                string.Empty,
                NativeMethodErrorCheckingLevel.None,
                NativeMethodStringEncoding.Unset);

            // The native function takes one argument, the VI reference, which is matched below to
            // the reference constant's output.
            methodBuilder.AddParameter(NativeMethodParameterType.AdaptToTypeHandleByValue, "viReference");

            var methodInfo = methodBuilder.CreateNativeMethodType();

            // The first parameter type is the VI reference input.
            var viReferenceParameterType = methodInfo.GetParameters().First();
            Core.Log.Assert(3326034244, viReferenceParameterType != NIType.Unset, "Parameter type should not be unset");

            // The call is created with error terminals, and the method info sets error checking to
            // None.
            var nativeMethodCallWithErrorTerminals = MethodCall.CreateNativeCallWithErrorTerminals(diagram, methodInfo);

            var thisVIReferenceConstantLegacyNode = CreateThisVIReferenceConstantLegacyNode(diagram);

            // The input terminal is found by the parameter type, so the call must have a terminal
            // of that type.
            var methodInputTerminal = nativeMethodCallWithErrorTerminals.GetTerminalInfo(viReferenceParameterType).First;

            // Wiring the constant into the call makes the native function receive this VI's own
            // reference when the reserve procedure runs.
            WiringHelpers.WireTogether(thisVIReferenceConstantLegacyNode.Terminals[0], methodInputTerminal);
        }

        /// <summary>
        /// Create a local VI reference constant,
        /// so we can register the local VI reference in the native callback.
        /// It is processed as a constant in the native backend.
        /// 
        /// The name of the returned <see cref="LegacyNode"/> must be consistent with
        /// the string NativeBackEndConstants.ThisVIReferenceName in NativeBackEndFDS
        /// </summary>
        /// <returns>the method call node</returns>
        private static LegacyNode CreateThisVIReferenceConstantLegacyNode(Diagram parentDiagram)
        {
            // the name here must be consistent with NativeBackEndConstants.ThisVIReferenceName from NativeBackEndFDS
            var vireferenceConstant = LegacyNode.Create(parentDiagram, "This VI Reference", "fpRefConst",
                true, false, 1);
            // A single output terminal of the VI refnum type makes this node a source that can be
            // wired to the call's input.
            vireferenceConstant.Terminals[0].Direction = Direction.Output;
            vireferenceConstant.Terminals[0].DataType = DfirTypes.VIRefnum;

            // used in native backend to register and get local VI references
            vireferenceConstant.Attributes.Add("isThisVIRef", true);

            // The node is marked functional and synchronous, so it reports no runtime side
            // effects.
            return vireferenceConstant;
        }
    }
}
