// Stand-in for the runtime engine's managed side: an action on a target's map of executables.
using System.Collections.Generic;
using NationalInstruments.Restricted.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>
    /// Works on the map of a target's executables (under the map's lock) and puts the executables it
    /// takes out into <paramref name="disposeList"/>.
    /// </summary>
    public delegate void ExecutionVIMapDisposer(Dictionary<NativeExecutableId, NativeTopLevelPanelExecutable> executionVIMap,
        List<NativeTopLevelPanelExecutable> disposeList);
}
