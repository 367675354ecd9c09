/*
 * Applies native target restrictions to DFIR nodes during semantic analysis, reporting problems by
 * attaching error messages to nodes, terminals or data items instead of throwing.
 * TargetCheckNodeCore is the entry point: for a root node it checks data items for front-panel
 * input/output use, maximum-sized history buffers and nested arrays. It then skips diagrams and
 * dispatches by node kind to method call, property node or foreign-node checks, followed by
 * terminal type checks, a loop timer ban and the rules' AdditionalCheck. Type validity combines
 * the injected ISyntaxCheckRules with a nested-array ban that is lifted only when the root's name
 * ends in ".m". Native library calls are handed to the rules for a loadability check.
 */
using System;
using NationalInstruments.Dfir;
using NationalInstruments.Compiler;
using NationalInstruments.Compiler.SemanticAnalysis;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir.Plugin;
using NationalInstruments.NativeTarget.Compiler.Dfir;
using NationalInstruments.Core;
using NationalInstruments.Linking;
using NationalInstruments.SourceModel;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary />
    public class NativeTargetSyntaxNodeChecker
    {
        /// <summary>
        /// Limit applied only to resolved calls that are neither unsupported nor native library
        /// calls; a call with 513 terminals gets a too-many-terminals error, one with 512 does not.
        /// </summary>
        private const int MaximumTerminalCount = 512;

        /// <summary>
        /// Messages that carry no node-specific data are built once and shared by all checks.
        /// </summary>
        private static readonly DfirMessage _unsupportedMethodCallTarget =
            new DfirMessage(MessageSeverity.Error, BuiltInMessageCategory.Semantic,
                NativeTargetCompilerErrorMessage.UnsupportedMethodCall);

        private static readonly DfirMessage _inputOutputUnsupported =
            new DfirMessage(MessageSeverity.Error, BuiltInMessageCategory.Semantic,
                NativeTargetCompilerErrorMessage.InputOutputUnsupported);

        private static readonly DfirMessage _historyBufferTooLarge =
            new DfirMessage(MessageSeverity.Error, BuiltInMessageCategory.Semantic,
                NativeTargetCompilerErrorMessage.HistoryBufferTooLarge);

        private readonly ISyntaxCheckRules _rules;

        /// <summary />
        public NativeTargetSyntaxNodeChecker(ISyntaxCheckRules rules)
        {
            _rules = rules;
        }

        private void CheckTerminalTypes(Node node, ISemanticAnalysisTargetInfo targetInfo)
        {
            // Wires and tunnels get no terminal type check from this method.
            if (node is Wire || node is Tunnel)
            {
                return;
            }

            // Constants and data accessors have their message set on the node, with wording
            // specific to their kind, rather than on a terminal.
            if (node is Constant constant)
            {
                CheckTerminalTypes(constant, targetInfo);
                return;
            }

            if (node is DataAccessor dataAccessor)
            {
                CheckTerminalTypes(dataAccessor, targetInfo);
                return;
            }

            // Any other node is checked only when it declares itself a candidate for the
            // invalid-type check.
            if (node.IsCandidateNodeForInvalidTypeCheck())
            {
                CheckTerminalTypesForCandidateNode(node, targetInfo);
            }
        }

        private void CheckTerminalTypesForCandidateNode(Node node, ISemanticAnalysisTargetInfo targetInfo)
        {
            foreach (var ownedTerminal in node.OwnedTerminals)
            {
                // Skip non-output terminals fed by a wire of the same datatype.
                if (ownedTerminal.Direction == Direction.Output ||
                    !ownedTerminal.IsConnected ||
                    ownedTerminal.ConnectedTerminal.DataType.EqualsWithoutModifiers(ownedTerminal.DataType) == false)
                {
                    // Type errors aren't caught by the normal core compiler type inferencing. We need to wait for place holders
                    // and such to be flattened. Otherwise we might show an extraneous message for place holder nodes.
                    if (!ownedTerminal.HasAnyErrors() &&
                        !TypeIsValid(node, ownedTerminal.DataType, targetInfo) &&
                        !node.CheckAsCandidateAndSetErrorForImproperlyFormedTypes(ownedTerminal) &&
                        node.IsCandidateNodeAndTerminalForInvalidTypeCheck(ownedTerminal))
                    {
                        // The conditions short-circuit in order, so
                        // CheckAsCandidateAndSetErrorForImproperlyFormedTypes runs only for
                        // terminals without errors whose type is invalid; if it sets its own error
                        // it returns true and this generic message is not added.
                        ownedTerminal.SetDfirMessage(TargetRestrictionSpecificUserMessages.CreateUnsupportedTypeTerminalOnTargetMessage(ownedTerminal.DataType));
                    }
                }
            }
        }

        private void CheckTerminalTypes(Constant node, ISemanticAnalysisTargetInfo targetInfo)
        {
            // Constants have no wiring exemption, so every constant's type is checked.
            if (!TypeIsValid(node, node.DataType, targetInfo))
            {
                node.SetDfirMessage(TargetRestrictionSpecificUserMessages.CreateUnsupportedTypeConstantOnTargetMessage(node.DataType));
            }
        }

        private void CheckTerminalTypes(DataAccessor node, ISemanticAnalysisTargetInfo targetInfo)
        {
            // Skip non-output terminals fed by a wire of the same datatype.
            if (node.Terminal.Direction == Direction.Output ||
                !node.Terminal.IsConnected ||
                node.Terminal.ConnectedTerminal.DataType.EqualsWithoutModifiers(node.Terminal.DataType) == false)
            {
                // Validity is judged on the terminal's type, while the message reports the data
                // item's type.
                if (!TypeIsValid(node, node.Terminal.DataType, targetInfo))
                {
                    node.SetDfirMessage(TargetRestrictionSpecificUserMessages.CreateUnsupportedTypeDataItemOnTargetMessage(node.DataItem.DataType));
                }
            }
        }

        /// <summary>
        /// Used by the IApplication.TargetCheckNodeCore.
        /// </summary>
        public void TargetCheckNodeCore(Node node, ISemanticAnalysisTargetInfo targetInfo, PropertyNodeInstanceTypeChecker isPropertyNodeInstanceTypeSupportedDelegate)
        {
            // Root-level data item checks run only when the node passed in is the root itself.
            var dfirRoot = node as DfirRoot;
            if (dfirRoot != null)
            {
                foreach (var dataItem in dfirRoot.DataItems)
                {
                    if (dataItem.ConnectorPaneConfiguration == DataItemConnectorPaneConfiguration.FrontPanelInputOutput)
                    {
                        // The message goes on the root, not the data item, and is set once for
                        // each offending data item.
                        dfirRoot.SetDfirMessage(_inputOutputUnsupported);
                    }

                    // A buffer size of int.MaxValue is treated as too large; any smaller size
                    // passes.
                    if (dataItem.BufferSize == int.MaxValue)
                    {
                        dataItem.SetDfirMessage(_historyBufferTooLarge);
                    }

                    // Only a direct array of arrays is flagged here; an array of clusters that
                    // contain arrays is not.
                    if (DisallowNestedArrays(node, targetInfo) && IsNestedArrayType(dataItem.DataType))
                    {
                        // Owner can't handle nested arrays on this target.
                        dataItem.SetDfirMessage(TargetRestrictionSpecificUserMessages.CreateUnsupportedTypeDataItemOnTargetMessage(dataItem.DataType));
                    }
                }
            }

            // Diagrams get no node or terminal checks, though a root reaching here has already had
            // its data items checked.
            if (node is Diagram)
            {
                return;
            }

            var nodeType = node.GetType();
            var dfirNodeType = typeof(Node);
            var checkerType = typeof(NativeTargetSyntaxNodeChecker);

            // Nodes defined in the core DFIR assembly or in this checker's assembly are treated as
            // native-target nodes; others must be legacy nodes or decomposable to avoid the
            // unsupported-node message.
            var isNativeTargetNode = nodeType.Assembly == dfirNodeType.Assembly ||
                                     nodeType.Assembly == checkerType.Assembly;

            var methodCall = node as MethodCall;
            var propertyNode = node as PropertyNode;

            if (methodCall != null)
            {
                // Calls made by reference skip the method call checks but still get the terminal
                // type checks below.
                if (!methodCall.IsCalledByReference)
                {
                    CheckMethodCall(methodCall, targetInfo);
                }
            }
            else if (propertyNode != null)
            {
                CheckPropertyNode(propertyNode, isPropertyNodeInstanceTypeSupportedDelegate);
            }

            // We support some nodes even without the attribute.
            else if (!isNativeTargetNode && !(node is LegacyBase))
            {
                var decomposable = node as IDecomposeImplementation;
                // A foreign node passes only if it can be decomposed for this target; lacking the
                // interface or returning NotDecomposable both mark it unsupported.
                if (decomposable == null || decomposable.DecomposeWhen(targetInfo) == DecomposeStrategy.NotDecomposable)
                {
                    node.SetDfirMessage(TargetRestrictionSpecificUserMessages.UnsupportedNode);
                }
            }

            // Terminal types are checked for every non-diagram node, even one already marked
            // unsupported above.
            CheckTerminalTypes(node, targetInfo);

            // Loop timers are rejected even though they may have passed every earlier check.
            if (node is LoopTimerNode)
            {
                node.SetDfirMessage(TargetRestrictionSpecificUserMessages.UnsupportedNode);
            }

            // Do any additional check for certain syntax nodes.
            _rules.AdditionalCheck(node);
        }

        private void CheckMethodCall(MethodCall methodCall, ISemanticAnalysisTargetInfo targetInfo)
        {
            // A negative ResolvedOverload means no overload was chosen, which the final branch
            // handles.
            if (methodCall.ResolvedOverload >= 0)
            {
                // The attribute is marked on the call only when the root registers an attribute
                // with this name and the call's value for it is true.
                if (methodCall.DfirRoot.HasNamedBaseAttributeToken(MethodCall.UnsupportedTargetAttribute))
                {
                    var attributeToken = methodCall.DfirRoot.GetNamedAttributeToken<bool>(MethodCall.UnsupportedTargetAttribute);
                    if (methodCall.GetAttribute(attributeToken))
                    {
                        methodCall.SetDfirMessage(TargetRestrictionSpecificUserMessages.UnsupportedNode);
                    }
                }

                var type = methodCall.Overloads[methodCall.ResolvedOverload];
                // An overload that does not implement the compiler attribute is accepted only as a
                // native, .NET or ActiveX method; anything else gets the unsupported-call error.
                if (type.DoesNotImplementMocCompilerAttribute() && !type.IsNativeMethodType() && !MethodCall.IsDotNetMethodTypeHack(type) && !ActiveXNITypeHelper.IsActiveXMethod(type))
                {
                    methodCall.SetDfirMessage(_unsupportedMethodCallTarget);
                }
                else if (type.IsNativeMethodType())
                {
                    // Native calls whose library path is specified on the diagram are accepted
                    // without any library check.
                    if (type.GetSpecifyPathOnDiagram())
                    {
                        return;
                    }

                    // Don't bother checking if the target doesn't match the target of the rules
                    if (targetInfo.TargetKind != _rules.TargetKind)
                    {
                        return;
                    }
                    var libraryPath = type.GetLibraryPath();

                    // The application library name is accepted without a loadability check; the
                    // comparison is exact string equality.
                    if (libraryPath == NativeMethodType.AppLibraryName)
                    {
                        return;
                    }

                    // An empty or null library path gets its own error and never reaches the
                    // loadability check.
                    if (string.IsNullOrEmpty(libraryPath))
                    {
                        methodCall.SetDfirMessage(TargetRestrictionSpecificUserMessages.EmptyPathOnLibrary);
                        return;
                    }

                    _rules.CheckMethodCallLibraryLoadable(methodCall);
                }
                else
                {
                    if (methodCall.Terminals.Count > MaximumTerminalCount)
                    {
                        methodCall.SetDfirMessage(MethodCallSpecificUserMessages.CreateTooManyTerminalsError(methodCall.Terminals.Count, MaximumTerminalCount, methodCall.TargetName));
                    }
                }
            }

            // Ignore those that aren't resolvable due to carrying the reserved namespace prefix.
            else if (!methodCall.TargetName.HasNonDefaultValue() || !methodCall.TargetName.Name.First.StartsWith(LocalizationHelpers.NotLocalized("NationalInstruments"), StringComparison.Ordinal))
            {
                // An unresolved call is flagged only when it has no earlier errors and its target
                // name is unset or its first name part lacks the reserved prefix, compared
                // ordinally and so case-sensitively.
                if (!methodCall.HasAnyErrors())
                {
                    methodCall.SetDfirMessage(_unsupportedMethodCallTarget);
                }
            }
        }

        private static void CheckPropertyNode(PropertyNode node, PropertyNodeInstanceTypeChecker isPropertyNodeInstanceTypeSupportedDelegate)
        {
            // Clusters, waveforms, digital tables, user-defined classes and .NET, ActiveX and VI
            // refnums are always accepted; every other instance type is decided by the delegate.
            var type = node.InstanceDataType;

            // The following types are "Invariant" and will be supported by all targets.
            if (type.IsCluster() || type.IsWaveform() || type.IsDigitalTable() || type.IsUserDefinedClass() ||
                type.IsDotNetRefnum() || type.IsActiveXRefnum() || type.IsVIRefnum())
            {
                return;
            }

            if (!isPropertyNodeInstanceTypeSupportedDelegate(node))
            {
                node.SetDfirMessage(TargetRestrictionSpecificUserMessages.CreateUnsupportedPropertyNodeInstanceTypeOnTargetMessage(type));
            }
        }

        private bool DisallowNestedArrays(Node node, ISemanticAnalysisTargetInfo targetInfo)
        {
            // Nested arrays are allowed only when the root's last name part ends with ".m",
            // ignoring case; a root named "Filter.M" allows them, while "Main" does not.
            return !node.DfirRoot.Name.Name.Last.EndsWith(".m", StringComparison.OrdinalIgnoreCase);
        }

        private bool IsNestedArrayType(NIType type)
        {
            return type.IsArray() && type.GetElementType().IsArray();
        }

        private bool TypeIsValid(Node node, NIType type, ISemanticAnalysisTargetInfo targetInfo)
        {
            // A type is valid only if the rules accept it and it is not an array of arrays where
            // nested arrays are disallowed.
            return _rules.IsValidType(type) && (!DisallowNestedArrays(node, targetInfo) || !IsNestedArrayType(type));
        }
    }
}
