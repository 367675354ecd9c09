// Stand-in for the host framework's EnableFrontPanelUpdatesExtensions: whether a VI reads or writes its
// front panel while it runs, so its panel must be kept up to date.
using System.Linq;

namespace NationalInstruments.Dfir
{
    public static class EnableFrontPanelUpdatesExtensions
    {
        /// <summary>
        /// True when a control or indicator is accessed while the VI runs: a data item with more than one
        /// accessor (a local read or write besides its terminal), or an accessor inside a structure.
        /// </summary>
        public static bool DoesRequireFrontPanelUpdates(DfirRoot dfirRoot) =>
            dfirRoot.DataItems.Any(item => item.DataAccessors.Count() > 1 || item.DataAccessors.Any(a => a.ParentDiagram != dfirRoot.BlockDiagram));
    }
}
