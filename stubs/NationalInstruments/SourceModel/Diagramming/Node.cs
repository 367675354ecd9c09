// Stand-in for the host framework's source model Node (in a namespace of its own so it does not clash with the DFIR Node; see README).
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.SourceModel.Diagramming
{
    /// <summary>A node of a diagram.</summary>
    public class Node : Connectable
    {
    }
}
