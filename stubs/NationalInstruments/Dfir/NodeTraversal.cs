// Stand-in for the host framework's DFIR traversal helpers: every node below a node, recursively.
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.Dfir
{
    public static class NodeTraversal
    {
        /// <summary>
        /// All nodes below <paramref name="node"/>, depth first: the nodes (wires included) of each diagram,
        /// and for each structure its border nodes and then the nodes of its diagrams. Diagrams themselves
        /// are not returned.
        /// </summary>
        public static IEnumerable<Node> GetAllNodes(this Node node)
        {
            var result = new List<Node>();
            Collect(node, result);
            return result;
        }

        /// <summary>The node itself followed by <see cref="GetAllNodes"/>.</summary>
        public static IEnumerable<Node> GetAllNodesIncludingSelf(this Node node) => new[] { node }.Concat(node.GetAllNodes());

        private static void Collect(Node node, List<Node> result)
        {
            switch (node)
            {
                case DfirRoot root:
                    Collect(root.BlockDiagram, result);
                    break;
                case Diagram diagram:
                    foreach (var child in diagram.Nodes.ToList())
                    {
                        result.Add(child);
                        Collect(child, result);
                    }
                    break;
                case Structure structure:
                    result.AddRange(structure.BorderNodes);
                    foreach (var inner in structure.Diagrams)
                    {
                        Collect(inner, result);
                    }
                    break;
            }
        }

        /// <summary>The node with the given <see cref="Node.UniqueId"/>; throws when there is none.</summary>
        public static T GetNodeById<T>(this IEnumerable<T> nodes, int id) where T : Node => nodes.First(n => n.UniqueId == id);
    }
}
