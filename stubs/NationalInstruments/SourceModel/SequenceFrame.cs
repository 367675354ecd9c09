// Stand-in for the host framework's sequence frame: a frame of a sequence structure.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Linking;
using NationalInstruments.SourceModel.Diagramming;

namespace NationalInstruments.SourceModel
{
    /// <summary>A frame of a structure whose frames run one after another.</summary>
    public class SequenceFrame : NestedDiagram, ISequentialMultipleFrameStructure
    {
        public SequenceFrame(ContentId identifier)
            : base(identifier)
        {
        }
    }
}
