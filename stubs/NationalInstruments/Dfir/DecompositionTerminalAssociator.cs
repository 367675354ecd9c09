// Stand-in for the host framework's DecompositionTerminalAssociator: maps the terminal names of a
// decomposed node to the terminals that replace them.
using System.Collections.Generic;

namespace NationalInstruments.Dfir
{
    public class DecompositionTerminalAssociator
    {
        private readonly Dictionary<string, Terminal> _byName = new Dictionary<string, Terminal>();

        public void AssociateTerminalByName(string name, Terminal terminal) => _byName[name] = terminal;

        /// <summary>The terminal associated with <paramref name="name"/>, or null.</summary>
        public Terminal GetTerminalByName(string name) => _byName.TryGetValue(name, out var terminal) ? terminal : null;
    }
}
