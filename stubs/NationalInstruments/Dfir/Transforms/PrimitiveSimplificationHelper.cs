// Stand-in for the host framework's PrimitiveSimplificationHelper.
using System.Collections.Generic;

namespace NationalInstruments.Dfir.Transforms
{
    public static class PrimitiveSimplificationHelper
    {
        /// <summary>The node with the given id; throws when there is none.</summary>
        public static T GetNodeById<T>(IEnumerable<T> nodes, int id) where T : Node => NodeTraversal.GetNodeById(nodes, id);
    }
}
