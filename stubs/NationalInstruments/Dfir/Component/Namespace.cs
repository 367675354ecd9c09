// Stand-in for the host framework's namespace of a GLL: its namespaces and the members it exports.
using System.Collections.Generic;

namespace NationalInstruments.Dfir.Component
{
    public class Namespace
    {
        public Namespace(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public IList<Namespace> Subspaces { get; } = new List<Namespace>();

        public IList<ComponentMember> ExportedMembers { get; } = new List<ComponentMember>();
    }
}
