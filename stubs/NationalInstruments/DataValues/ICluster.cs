// Stand-in for the host framework's ICluster: a cluster value, elements by position with names.
using System.Collections.Generic;

namespace NationalInstruments.DataValues
{
    public interface ICluster
    {
        int Count { get; }

        IList<string> Names { get; }

        object this[int index] { get; set; }
    }
}
