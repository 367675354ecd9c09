// Stand-in for the runtime engine: simulation ids of VIs.
using System.Collections.Generic;

using NationalInstruments.ExecutionFramework;

namespace NationalInstruments.NativeTarget.Runtime.Engine
{
    /// <summary>Simulation exports: ids handed out and the id each VI runs under.</summary>
    public sealed partial class NativeEngine
    {
        private readonly Dictionary<VIReference, int> _simulationIds = new Dictionary<VIReference, int>();
        private int _lastSimulationId;

        public int AddSimulation()
        {
            lock (_lock)
            {
                return ++_lastSimulationId;
            }
        }

        public MgErr FpgaGetActiveSimID(ref int simId)
        {
            lock (_lock)
            {
                if (_lastSimulationId == 0)
                {
                    return MgErr.MgArgErr;
                }
                simId = _lastSimulationId;
                return MgErr.NoError;
            }
        }

        public int SetSimulationIDForVI(ref VIReference viReference, int simId)
        {
            lock (_lock)
            {
                if (!_vis.ContainsKey(viReference))
                {
                    return -1;
                }
                _simulationIds[viReference] = simId;
                return 0;
            }
        }

        public int GetSimulationIDForVI(ref VIReference viReference)
        {
            lock (_lock)
            {
                return _simulationIds.TryGetValue(viReference, out int id) ? id : -1;
            }
        }

        /// <summary>Releases what a context shares with the host; nothing is shared here, so 0.</summary>
        public int NextGen_CheckHostAndCleanupSharedResources(NativeLVContext targetContext)
        {
            return FindContext(targetContext) == null ? -1 : 0;
        }
    }
}
