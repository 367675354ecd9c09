/*
 * Rewrites async channel types to VI refnum types in a DfirRoot, in two ordered passes. If the
 * root is itself an Instantiate VI, the first pass wires a strict static VI reference to each
 * unwired output data accessor. That reference points to a sibling Channel VI that the shared
 * compiler looks up. The second pass walks the whole diagram, including any nodes the first pass
 * added. It swaps async channel constants for calls to an Instantiate VI, then changes terminal,
 * data item, connector pane and overload types so that channel types, even those inside named
 * types, become VIRefnum. Cancellation is checked at entry and after each Instantiate lookup in
 * the second pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.Linking;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// Perform data type replacement of Async Channels contents containing VI references.
    /// This is required because the Channel library supports passing VI references through async channels,
    /// and this is not supported by native LabVIEW.
    /// </summary>
    public sealed class ChannelWireTypeReplaceTransform : IAsyncDfirTransform
    {
        /// <summary>
        /// Resolves a build spec and qualified name to a target DfirRoot; both passes use it, and a
        /// null result means no such root was found.
        /// </summary>
        private readonly IAnyMocCompiler _anyMocCompiler;

        /// <summary>
        /// Creates a new transform
        /// </summary>
        /// <param name="anyMocCompiler">compiler to use to fetch Channel Instantiate DfirRoots</param>
        public ChannelWireTypeReplaceTransform(IAnyMocCompiler anyMocCompiler)
        {
            _anyMocCompiler = anyMocCompiler;
        }

        /// <summary>
        /// Perform wire type replacement of all types inside Async Channels
        /// </summary>
        /// <param name="dfirRoot">dfirRoot to perform wire type replacement on</param>
        /// <param name="cancellationToken">cancellationToken</param>
        /// <returns>task</returns>
        public async Task ExecuteAsync(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            Verifier.VerifyArgumentIsNotNull(dfirRoot, "dfirRoot");
            // Stops before any graph mutation if the compile was already canceled.
            if (cancellationToken.IsCancellationRequested)
            {
                CompileCanceledException.ThrowIt();
            }

            // Runs first so the static references it adds are on the diagram before the
            // type-rewriting pass walks every node.
            await PatchInstantiateVIsAsync(dfirRoot, cancellationToken);

            await ReplaceRemainingChannelTerminalsWithVIRefnumAndConvertConstantsAsync(dfirRoot, cancellationToken);
        }

        private async Task PatchInstantiateVIsAsync(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            // Only roots whose last name identifier is Instantiate.gvi, compared
            // case-insensitively, are patched here.
            if (!IsChannelInstantiate(dfirRoot.Name.Name))
            {
                return;
            }

            // If this is a Channel Instantiate, its data item value terminals are dynamically typed, and need to be
            // rewired to have their type be the VIRefnum type.
            foreach (var accessor in dfirRoot.DataItems.SelectMany(i => i.DataAccessors))
            {
                var terminal = accessor.Terminal;
                // Only unwired output terminals are patched; connected terminals and input
                // terminals keep their current wiring.
                if (terminal.IsConnected || terminal.Direction != NationalInstruments.Dfir.Direction.Output)
                {
                    // This is not a dangling output terminal.
                    continue;
                }
                int cTargetDepth = dfirRoot.Name.Name.Identifiers.Count();
                // Drops the last identifier, so for identifiers [A, B, Instantiate.gvi] the path
                // is [A, B].
                var path = dfirRoot.Name.Name.Identifiers.Take(cTargetDepth - 1).ToList();

                // This terminal may need replacing -- build the name of the Channel VI next to this one
                // to find its connector pane type.
                var mName = ")Channel.gvi";
                // With the example path this gives [A, B, )Channel.gvi], a sibling of the
                // Instantiate VI.
                var nNewName = new QualifiedName(path.Append(mName));
                var xne = ExtendedQualifiedName.CreateDefinitionName(nNewName, path.Last());
                NationalInstruments.Dfir.BuildSpec iSpec = MethodCall.GetTargetBuildSpec(xne, dfirRoot);
                var xSpecAndQName = new SpecAndQName(iSpec, xne);
                var dfirRootT = await _anyMocCompiler.GetTargetDfirAsync(xSpecAndQName, cancellationToken, new ProgressToken(), "PatchInstantiateVIsAsync");
                // A null root means the one-paren name was not found, so a second lookup is tried.
                if (dfirRootT == null)
                {
                    // try again with two parens like for cluster-based constructors
                    mName = "))Channel.gvi";
                    nNewName = new QualifiedName(path.Append(mName));
                    xne = ExtendedQualifiedName.CreateDefinitionName(nNewName, path.Last());
                    iSpec = MethodCall.GetTargetBuildSpec(xne, dfirRoot);
                    xSpecAndQName = new SpecAndQName(iSpec, xne);
                    dfirRootT = await _anyMocCompiler.GetTargetDfirAsync(xSpecAndQName, cancellationToken, new ProgressToken(), "PatchInstantiateVIsAsync");
                }
                // If neither name resolves, the terminal is left as it is for the second pass to
                // handle.
                if (dfirRootT != null)
                {
                    var requestedType = dfirRootT.MethodType;
                    // Channel parameters in the connector pane become VIRefnum parameters before
                    // the type is used as the strict reference type.
                    requestedType = FixOverloadTypeToReplaceEmbeddedChannelTypes(xne, requestedType);

                    var staticRef = StaticVIReferenceNode.Create(
                        accessor.ParentDiagram,
                        mName,
                        xne,
                        isStrict: true,
                        referencedVIReferenceType: requestedType);

                    var refOutputTerminal = staticRef.VIReferenceOutTerminal;
                    // After wiring, the terminal and its data item are both set to VIRefnum so
                    // their types agree.
                    WiringHelpers.WireTogether(refOutputTerminal, terminal, default(SourceModelIdSource));
                    terminal.DataType = DfirTypes.VIRefnum;
                    accessor.DataItem.DataType = terminal.DataType;
                }
            }
        }

        /// <summary>
        /// Mapping callback for the type walker, applied to each type it visits. Typedefs are
        /// returned unchanged. Parameters whose data type is a channel become VIRefnum parameters
        /// that have no output passing rule. A bare channel type becomes VIRefnum. Every other type
        /// is returned as it is.
        /// </summary>
        private static NIType ReplaceDataTypeAsyncChannelWithVIRefnum(NIType original)
        {
            if (original.IsTypedef()) 
            {
                // This will be taken care of internally (i.e. all internal nodes to this typedef) by the only caller of this method.
                return original;
            }
            if (original.IsParameter())
            {
                if (DfirTypes.IsAsyncChannelType(original.GetDataType()))
                {
                    // A channel parameter with any output rule becomes a VIRefnum input passed by
                    // reference, so an output channel becomes an input refnum.
                    if (original.GetOutputParameterPassingRule() != NIParameterPassingRule.Unspecified)
                    {
                        var builder = DfirTypes.VIRefnum.DefineParameter(original.GetName());
                        builder.InputParameterPassingRule = NIParameterPassingRule.ByReference;
                        builder.OutputParameterPassingRule = NIParameterPassingRule.Unspecified;
                        return builder.CreateType();
                    }

                    var inputRule = original.GetInputParameterPassingRule();
                    // An input-only channel parameter keeps its input passing rule.
                    if (inputRule != NIParameterPassingRule.Unspecified)
                    {
                        var builder = DfirTypes.VIRefnum.DefineParameter(original.GetName());
                        builder.InputParameterPassingRule = inputRule;
                        builder.OutputParameterPassingRule = NIParameterPassingRule.Unspecified;
                        return builder.CreateType();
                    }
                }

                // Reached by non-channel parameters and by channel parameters whose input and
                // output rules are both Unspecified.
                return original;
            }
            if (DfirTypes.IsAsyncChannelType(original))
            {
                return DfirTypes.VIRefnum;
            }

            return original;
        }

        /// <summary>
        /// Try, and modify the type if needed, for internals of the type replacing async channel types with the VIRefType
        /// </summary>
        /// <param name="original">the original type</param>
        /// <param name="newType">the new one computed</param>
        /// <returns>returns true if the type actually changed and the type is now different</returns>
        private static bool TryModifyTypeForInternalChannel(NIType original, out NIType newType)
        {
            // Walks into the internals of named types as well, so a cluster holding a channel is
            // also rewritten; any difference from the original reports a change.
            newType = ReplaceTypeWithTypeWalkerExtensions.ReplaceTypeWithTypeIncludingInternalsOfNamedTypes(original, ReplaceDataTypeAsyncChannelWithVIRefnum);
            return newType != original;
        }

        private async Task<MethodCall> ReplaceChannelConstantWithInstantiateMethodCallsAsync(Constant constant, CompileCancellationToken cancellationToken)
        {
            var terminal = constant.OutputTerminal;
            var wireTerminal = terminal.ConnectedTerminal;

            // The Instantiate VI is chosen from the channel's flush type, resolved relative to the
            // constant's own root.
            var specAndQName = GetSpecAndQNameForInstantiate(terminal.DataType, constant.DfirRoot);
            var asyncChannelInstantiateRoot = await FetchAsynchChannelInstantiateDfirRootAsync(specAndQName, cancellationToken);

            // When no Instantiate root is found, a placeholder signature is used: one parameter
            // named out, of type VIRefnum, with no input rule and a by-reference output.
            var methodCall = asyncChannelInstantiateRoot == null ?
                MethodCall.Create(constant.ParentDiagram, DfirRootMethodType.CreateDfirRootMethodTypeForMissingDfirRoot(specAndQName, 
                    EnumerableHelper.ToEnumerable(new CompileSignatureParameter("out", "out", DfirTypes.VIRefnum, NIParameterPassingRule.Unspecified, NIParameterPassingRule.ByReference, 0)))) :
                MethodCall.Create(constant.ParentDiagram, asyncChannelInstantiateRoot);
            var newOutputTerminal = methodCall.OutputTerminals.FirstOrDefault();
            if (newOutputTerminal != null)
            {
                // The constant is replaced only when the call has no control inputs; otherwise the
                // constant stays in place and the new call is left unwired.
                if (!methodCall.InputTerminals.Any(t => t.Usage == TerminalUsage.Control))
                {
                    // Moves the wire from the constant's output onto the call's first output
                    // before the constant is removed.
                    wireTerminal.ConnectTo(newOutputTerminal);
                    constant.RemoveFromGraph();
                    // remove any debug point
                    foreach (var connectedTerminal in wireTerminal.ParentNode.Terminals.Select(t => t.ConnectedTerminal).ToList())
                    {
                        if (connectedTerminal?.ParentNode is DebugPoint debugPoint)
                        {
                            WiringHelpers.UnwireJustTheBranch(connectedTerminal);
                            debugPoint.RemoveConnection(connectedTerminal);
                        }
                    }
                }
            }
            return methodCall;
        }

        private async Task<DfirRoot> FetchAsynchChannelInstantiateDfirRootAsync(SpecAndQName specAndQName, CompileCancellationToken cancellationToken)
        {
            var dfirRoot = await _anyMocCompiler.GetTargetDfirAsync(specAndQName, cancellationToken, new ProgressToken(), "FetchAsynchChannelInstantiateDfirRootAsync");
            // Checked after each fetch so that a canceled compile stops before the next constant
            // is replaced.
            if (cancellationToken.IsCancellationRequested)
            {
                CompileCanceledException.ThrowIt();
            }
            return dfirRoot;
        }

        private async Task ReplaceRemainingChannelTerminalsWithVIRefnumAndConvertConstantsAsync(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            // Snapshot taken first because each replacement adds and removes nodes on the diagram.
            var channelConstants = dfirRoot.BlockDiagram.GetAllNodes().OfType<Constant>().Where(c => DfirTypes.IsAsyncChannelType(c.OutputTerminal.DataType)).ToList();

            foreach (var constant in channelConstants)
            {
                await ReplaceChannelConstantWithInstantiateMethodCallsAsync(constant, cancellationToken);
            }

            // Traverse nodes which might have VI refnum dynamic as input or output data types that are
            // no longer async channel, but is an async channel internally...
            foreach (var node in dfirRoot.BlockDiagram.GetAllNodes())
            {
                // Set when any terminal type changes; a method call flagged this way gets all of
                // its overloads rewritten as well.
                bool shouldReplaceInternalTypes = false;

                foreach (var terminal in node.Terminals)
                {
                    NIType newType;
                    if (TryModifyTypeForInternalChannel(terminal.DataType, out newType))
                    {
                        terminal.DataType = newType;

                        shouldReplaceInternalTypes = true;

                        // A data accessor's data item is given the same new type so that the item
                        // and its accessor stay consistent.
                        if (node is DataAccessor xAccessor)
                        {
                            xAccessor.DataItem.DataType = newType;
                        }
                    }
                }

                // Deal with static VI reference connector pane types
                if (node is StaticVIReferenceNode staticRef)
                {
                    NIType xNewType;
                    // The referenced connector pane type is checked separately from the node's
                    // terminals, since it can hold channels even when no terminal does.
                    if (TryModifyTypeForInternalChannel(staticRef.ReferencedVIConnectorPaneType, out xNewType))
                    {
                        staticRef.ReferencedVIConnectorPaneType = xNewType;
                    }   
                }

                if (shouldReplaceInternalTypes)
                {
                    if (node is MethodCall methodCall)
                    {
                        FixAllOverridesOfMethodCall(methodCall);
                    }
                }
            }
        }

        private static SpecAndQName GetSpecAndQNameForInstantiate(NIType channelType, DfirRoot callerDfirRoot)
        {
            DfirTypes.ReadAsyncChannelCoreTypes(channelType, out var elementType, out var flushType);

            // Only the flush type's first enumeration name is used. For a first name X, the target
            // becomes [X, Instantiate.gvi], qualified relative to the caller.
            var elementTypeName = flushType.GetEnumerationNames().First();
            var identifiers = new[] { elementTypeName, "Instantiate.gvi" };
            var extendedQualifiedName = callerDfirRoot.MakeQualifiedNameForMethodCall(identifiers, elementTypeName);

            BuildSpec buildSpec = MethodCall.GetTargetBuildSpec(extendedQualifiedName, callerDfirRoot);
            return new SpecAndQName(buildSpec, extendedQualifiedName);
        }

        private static NIType FixOverloadTypeToReplaceEmbeddedChannelTypes(ExtendedQualifiedName targetName, NIType overloadType)
        {
            // Compute a list of DfirMethodSignatureParameters whose types no longer contain Channels
            var signatureParameters = CompileSignatureParameterHelper.GetCompileParameters(overloadType).ToList();
            // Each parameter's index i is reused as its position in the rebuilt signature.
            for (int i = 0; i < signatureParameters.Count; i++)
            {
                var p = signatureParameters[i];
                NIType newType;
                var isAsyncChannelType = DfirTypes.IsAsyncChannelType(p.ParameterType);
                if (TryModifyTypeForInternalChannel(p.ParameterType, out newType))
                {
                    NIParameterPassingRule inputPassingRule;
                    NIParameterPassingRule outputPassingRule;
                    // A top-level channel becomes ByValue if it was ByValue and ByReference
                    // otherwise, with no output rule. Types that only contain a channel keep both
                    // of their rules.
                    if (isAsyncChannelType)
                    {
                        inputPassingRule = p.InputPassingRule == NIParameterPassingRule.ByValue ? NIParameterPassingRule.ByValue : NIParameterPassingRule.ByReference;
                        outputPassingRule = NIParameterPassingRule.Unspecified;
                    }
                    else
                    {
                        inputPassingRule = p.InputPassingRule;
                        outputPassingRule = p.OutputPassingRule;
                    }
                    signatureParameters[i] = new CompileSignatureParameter(p.PositionalName, p.UserVisibleName, newType, inputPassingRule, outputPassingRule, i);
                }
            }
            // The rebuilt method type carries the target name that was passed in, not a name taken
            // from the original overload.
            return DfirMethodType.CreateDfirMethodType(targetName, signatureParameters);
        }

        private void FixAllOverridesOfMethodCall(MethodCall methodCall)
        {
            var newOverloads = new List<NIType>();
            // The previously resolved overload is saved so it can be assigned back after the
            // overload list is replaced.
            var oldResolved = methodCall.ResolvedOverload;
            foreach (var overload in methodCall.Overloads)
            {
                var newOverload = FixOverloadTypeToReplaceEmbeddedChannelTypes(methodCall.TargetName, overload);
                newOverloads.Add(newOverload);
            }
            methodCall.SetOverloads(newOverloads);
            methodCall.ResolvedOverload = oldResolved;
        }

        private static bool IsChannelInstantiate(QualifiedName name)
        {
            // Case-insensitive, so a name ending in instantiate.GVI also matches.
            return name.Last.Equals("Instantiate.gvi", StringComparison.OrdinalIgnoreCase);
        }
    }
}
