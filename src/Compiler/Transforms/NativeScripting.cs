using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// Builds small DFIR subroutines in code for the native target's decompositions.
    /// </summary>
    public class NativeScripting
    {
        /// <summary>
        /// Connector pane index of the first operand.
        /// </summary>
        public const int XIndex = 0;

        /// <summary>
        /// Connector pane index of the second operand.
        /// </summary>
        public const int YIndex = 1;

        /// <summary>
        /// Connector pane index of the Boolean that selects subtracting (true) over adding (false).
        /// </summary>
        public const int SubtractIndex = 2;

        /// <summary>
        /// Connector pane index of the result.
        /// </summary>
        public const int ResultIndex = 3;

        /// <summary>
        /// Builds the add/sub subroutine used by the CORDIC iterations: x and y in, a Boolean choosing
        /// x - y (true) or x + y (false), the result out. Its data items take the types wired to them, so
        /// the one subroutine serves every call; it is built for the build spec of <paramref name="callerRoot"/>.
        /// </summary>
        /// <param name="callerRoot">The root whose add/sub calls are to be replaced.</param>
        /// <returns>A new root holding the subroutine.</returns>
        public DfirRoot AddSubNodeSubroutine(DfirRoot callerRoot)
        {
            var subroutine = DfirRoot.Create(callerRoot.SpecAndQName);
            var diagram = subroutine.BlockDiagram;
            var x = DataItem.Create(subroutine, "x", NIType.Unset, XIndex, DataItemConnectorPaneConfiguration.Control);
            var y = DataItem.Create(subroutine, "y", NIType.Unset, YIndex, DataItemConnectorPaneConfiguration.Control);
            var subtract = DataItem.Create(subroutine, "subtract", PFTypes.Boolean, SubtractIndex, DataItemConnectorPaneConfiguration.Control);
            var result = DataItem.Create(subroutine, "x+-y", NIType.Unset, ResultIndex, DataItemConnectorPaneConfiguration.Indicator);

            // Case 0 (false) adds, case 1 (true) subtracts; both read the same x and y tunnels and
            // write the same result tunnel.
            var choice = CaseStructure.Create(diagram, 2);
            WiringHelpers.WireTogether(DataAccessor.Create(diagram, subtract, Direction.Output).Terminal, choice.Selector.GetOuterTerminal(0));
            var xTunnel = Tunnel.Create(choice, Direction.Input);
            var yTunnel = Tunnel.Create(choice, Direction.Input);
            var resultTunnel = Tunnel.Create(choice, Direction.Output);
            WiringHelpers.WireTogether(DataAccessor.Create(diagram, x, Direction.Output).Terminal, xTunnel.GetOuterTerminal(0));
            WiringHelpers.WireTogether(DataAccessor.Create(diagram, y, Direction.Output).Terminal, yTunnel.GetOuterTerminal(0));
            WiringHelpers.WireTogether(resultTunnel.GetOuterTerminal(0), DataAccessor.Create(diagram, result, Direction.Input).Terminal);

            var add = AddPrimitive.Create(choice.Diagrams[0]);
            WiringHelpers.WireTogether(xTunnel.GetInnerTerminal(0, 0), add.XTerminal);
            WiringHelpers.WireTogether(yTunnel.GetInnerTerminal(0, 0), add.YTerminal);
            WiringHelpers.WireTogether(add.XPlusYTerminal, resultTunnel.GetInnerTerminal(0, 0));

            var sub = SubtractPrimitive.Create(choice.Diagrams[1]);
            WiringHelpers.WireTogether(xTunnel.GetInnerTerminal(1, 0), sub.XTerminal);
            WiringHelpers.WireTogether(yTunnel.GetInnerTerminal(1, 0), sub.YTerminal);
            WiringHelpers.WireTogether(sub.XMinusYTerminal, resultTunnel.GetInnerTerminal(1, 0));
            return subroutine;
        }
    }
}
