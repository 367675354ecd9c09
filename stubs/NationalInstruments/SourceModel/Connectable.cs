// Stand-in for the host framework's Connectable: a model element that wires connect to.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.SourceModel
{
    /// <summary>A model element that wires connect to.</summary>
    public abstract class Connectable : Content
    {
    }
}
