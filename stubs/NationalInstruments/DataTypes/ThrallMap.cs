// Stand-in for the host framework's ThrallMap: for each output parameter (thrall) of a connector pane,
// the input parameters (sources) whose data it may reuse, by parameter name.
using System.Collections.Generic;

namespace NationalInstruments.DataTypes
{
    public class ThrallMap : Dictionary<string, IEnumerable<string>>
    {
    }
}
