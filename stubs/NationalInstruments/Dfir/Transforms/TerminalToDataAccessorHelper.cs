// Stand-in for the host framework's TerminalToDataAccessorHelper: finds the data accessor of a subroutine
// that stands for a terminal of a node calling it.
using System.Linq;

namespace NationalInstruments.Dfir.Transforms
{
    public static class TerminalToDataAccessorHelper
    {
        /// <summary>
        /// The accessor of the data item of <paramref name="subroutine"/> named as the terminal (else whose
        /// connector pane index is the terminal's position). An item without accessor gets one on the block
        /// diagram (a reader for controls, a writer for indicators).
        /// </summary>
        public static DataAccessor MapMethodCallTerminalToDataAccessor(Terminal terminal, DfirRoot subroutine)
        {
            var item = subroutine.DataItems.FirstOrDefault(i => terminal.Name != null && i.Name == terminal.Name)
                ?? subroutine.DataItems.First(i => i.ConnectorPaneIndex == terminal.Index);
            return item.DataAccessors.FirstOrDefault()
                ?? DataAccessor.Create(subroutine.BlockDiagram, item, item.IsOutput ? Direction.Input : Direction.Output);
        }
    }
}
