// Stand-in for the host framework's NestedDiagram: a diagram inside a structure.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.SourceModel.Diagramming;

namespace NationalInstruments.SourceModel
{
    /// <summary>A diagram inside a structure (a loop's body, a frame, a case).</summary>
    public class NestedDiagram : Diagram
    {
    }
}
