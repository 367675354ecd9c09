// Stand-in for the host framework's OrderConnection: an ordering edge between two nodes.
namespace NationalInstruments.Dfir
{
    public sealed class OrderConnection
    {
        public OrderConnection(Node upstream, Node downstream)
        {
            Upstream = upstream;
            Downstream = downstream;
        }

        public Node Upstream { get; }

        public Node Downstream { get; }

        public override bool Equals(object obj) => obj is OrderConnection o && o.Upstream == Upstream && o.Downstream == Downstream;

        public override int GetHashCode() => (Upstream?.GetHashCode() ?? 0) ^ (Downstream?.GetHashCode() ?? 0);
    }
}
