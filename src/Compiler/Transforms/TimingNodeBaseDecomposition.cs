using System;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// Presents a class for converting the various timing primitives to
    /// the corresponding lowered intrinsic vis.
    /// </summary>
    public class TimingNodeBaseDecomposition : NodeDecomposition<TimingNodeBase>
    {
        /// <summary>
        /// Gets the vi template name string.
        /// </summary>
        public override string VITemplateNameString
        {
            get
            {
                return "node_template_TimingPrimitives.gvi";
            }
        }

        /// <summary>
        /// This method is where the user should invoke methods on the inlined vi to perform
        /// arbitrary changes, including adding new primitives, removing primitives
        /// and calling the <see cref="DfirRoot.TerminalUpdateSupport.UpdateOwningNodes(DfirRoot)"/>
        /// method to sync up terminals.
        /// </summary>
        /// <param name="prim">The primitive to decompose.</param>
        /// <param name="implementation">The root of the inlined VI.</param>
        /// <returns>The updated implementation.</returns>
        public override DfirRoot UpdateImplementation(TimingNodeBase prim, DfirRoot implementation)
        {
            var association = DecompositionAssociator.Create();
            Terminal caseSelectorTerminal = null;
            Terminal newTickTerminal = null;
            Node multipleToWaitAccessor = null;
            Node timeToWaitAccessor = null;

            // Constants are classified by what their consumer feeds: one that reaches a case
            // selector chooses the timing operation, and one that reaches a tunnel chooses the
            // units. If the template holds neither, the terminal stays null and the rewiring below
            // is given a null terminal.
            foreach (var node in implementation.BlockDiagram.Nodes)
            {
                if (node is Constant)
                {
                    foreach (var terminal in node.OutputTerminals[0].ConnectedTerminal.ParentNode.OutputTerminals)
                    {
                        if (terminal.ConnectedTerminal.ParentNode is CaseSelector)
                        {
                            caseSelectorTerminal = node.OutputTerminals[0];
                        }
                        else if (terminal.ConnectedTerminal.ParentNode is Tunnel)
                        {
                            newTickTerminal = node.OutputTerminals[0];
                        }
                    }
                }

                if (node is DataAccessor)
                {
                    var accessor = node as DataAccessor;
                    // The accessors are matched by their fixed data item names, so renaming them
                    // in the template breaks this lookup and leads to a null dereference further
                    // down.
                    if (accessor.DataItem.Name == LocalizationHelpers.NotLocalized("multiple to wait")) 
                    {
                        multipleToWaitAccessor = node;
                    }
                    else if (accessor.DataItem.Name == LocalizationHelpers.NotLocalized("time to wait")) 
                    {
                        timeToWaitAccessor = node;
                    }
                }
            }

            // These selector values are 0 for wait, 1 for wait-until-next-multiple and 2 for tick
            // count. The same constants are reused as unit selectors: 0 for ticks, 1 for
            // microseconds and 2 for milliseconds.
            var constantZero = Constant.Create(
                implementation.BlockDiagram,
                0,
                PFTypes.Int32);

            var constantOne = Constant.Create(
                implementation.BlockDiagram,
                1,
                PFTypes.Int32);

            var constantTwo = Constant.Create(
                implementation.BlockDiagram,
                2,
                PFTypes.Int32);

            // The types are narrowed before the constants are wired in, and this also retypes the
            // three constants just created. Counter sizes other than 8 and 16 bits keep the
            // template's types.
            UpdateDatatypes(
                prim,
                implementation);

            // Tick count takes no input, so both wait accessors are removed.
            if (prim is TickCountNode)
            {   
                association.UpdateConnections(
                    caseSelectorTerminal,
                    constantTwo.OutputTerminal);

                timeToWaitAccessor.RemoveFromGraphWithUnwire();
                multipleToWaitAccessor.RemoveFromGraphWithUnwire();
            }
            else
            {
                // A timing node that is none of these three kinds leaves the selector and both
                // accessors as they are.
                if (prim is WaitNode)
                {
                    association.UpdateConnections(
                         caseSelectorTerminal,
                         constantZero.OutputTerminal);

                    multipleToWaitAccessor.RemoveFromGraphWithUnwire();
                }
                else if (prim is WaitUntilNextMultipleNode)
                {
                    association.UpdateConnections(
                        caseSelectorTerminal,
                        constantOne.OutputTerminal);

                    timeToWaitAccessor.RemoveFromGraphWithUnwire();
                }
            }

            UpdateTimingUnits(
                prim,
                newTickTerminal,
                constantZero,
                constantOne,
                constantTwo);

            return implementation;
        }

        private static void UpdateDatatypes(TimingNodeBase node, DfirRoot inlinedVI)
        {
            if (node.CounterSize == TimingCounterSize.Bits16)
            {
                inlinedVI.BlockDiagram.SetAllDataTypes(PFTypes.UInt16);
            }
            else if (node.CounterSize == TimingCounterSize.Bits8)
            {
                inlinedVI.BlockDiagram.SetAllDataTypes(PFTypes.UInt8);
            }
        }

        private static void UpdateTimingUnits(
            TimingNodeBase node,
            Terminal newTerminal,
            Constant ticksConstant,
            Constant microSecondsConstant,
            Constant milliSecondsConstant)
        {
            var association = DecompositionAssociator.Create();

            // Any unit other than ticks or milliseconds falls through to microseconds.
            if (node.Units == TimingUnit.Ticks)
            {
                association.UpdateConnections(
                    newTerminal,
                    ticksConstant.OutputTerminal);
            }
            else if (node.Units == TimingUnit.MilliSeconds)
            {
                association.UpdateConnections(
                    newTerminal,
                    milliSecondsConstant.OutputTerminal);
            }
            else
            {
                association.UpdateConnections(
                    newTerminal,
                    microSecondsConstant.OutputTerminal);
            }
        }

        /// <summary>
        /// Use this to return you've already been called once and don't want to be called again.
        /// </summary>
        /// <param name="node">The node to decompose.</param>
        /// <returns>True if the node should be decomposed; false otherwise.</returns>
        protected override bool IsDecomposable(TimingNodeBase node)
        {
            // A 32-bit millisecond timer is left as it is, and so is every loop timer; everything
            // else is lowered through the template.
            return !((node.Units == TimingUnit.MilliSeconds && node.CounterSize == TimingCounterSize.Bits32) || (node is LoopTimerNode));
        }

        /// <summary>
        /// Determines if a VI has the necessary terminals for decomposition.
        /// </summary>
        /// <param name="node">The node to decompose.</param>
        /// <param name="compilerSupport">The compiler support for the transform.</param>
        /// <returns>True if valid; false otherwise.</returns>
        protected override bool IsValidSignature(TimingNodeBase node, ICompilerSupportForVITemplate compilerSupport)
        {
            // Every signature is accepted; the terminal lookups in the implementation assume the
            // template's layout instead.
            return true;
        }
    }
}
