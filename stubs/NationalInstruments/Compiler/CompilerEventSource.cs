// Stand-in for the host framework's CompilerEventSource: traces of the compiler; records critical section entries in memory.
using System.Collections.Generic;

namespace NationalInstruments.Compiler
{
    public sealed class CompilerEventSource
    {
        private readonly Dictionary<long, string> _holders = new Dictionary<long, string>();

        public static CompilerEventSource Log { get; } = new CompilerEventSource();

        public void CriticalSectionStart(long criticalSectionId, SpecAndQName specAndQName, string location)
        {
            lock (_holders)
            {
                _holders[criticalSectionId] = specAndQName + " (" + location + ")";
            }
        }

        public void CriticalSectionStop(long criticalSectionId, SpecAndQName specAndQName)
        {
            lock (_holders)
            {
                _holders.Remove(criticalSectionId);
            }
        }
    }
}
