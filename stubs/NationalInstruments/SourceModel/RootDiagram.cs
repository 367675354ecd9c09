// Stand-in for the host framework's RootDiagram: the top diagram of a definition.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.SourceModel.Diagramming;

namespace NationalInstruments.SourceModel
{
    /// <summary>The top diagram of a definition.</summary>
    public class RootDiagram : Diagram
    {
    }
}
