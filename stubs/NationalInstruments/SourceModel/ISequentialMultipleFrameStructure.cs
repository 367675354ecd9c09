// Stand-in for the host framework's ISequentialMultipleFrameStructure: a frame of a structure whose frames run in order.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Linking;
using NationalInstruments.SourceModel.Diagramming;

namespace NationalInstruments.SourceModel
{
    /// <summary>A frame of a structure whose frames run one after another.</summary>
    public interface ISequentialMultipleFrameStructure
    {
    }
}
