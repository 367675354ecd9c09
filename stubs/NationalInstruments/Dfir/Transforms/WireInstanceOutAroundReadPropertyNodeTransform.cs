// Stand-in for the host framework's WireInstanceOutAroundReadPropertyNodeTransform: lets the instance of a reading
// property node (or field accessor) flow past it. The stand-in nodes pass their instance through already.
using System;
using NationalInstruments.Compiler;
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir.Transforms
{
    public class WireInstanceOutAroundReadPropertyNodeTransform<T> : IDfirTransform
        where T : Node
    {
        public WireInstanceOutAroundReadPropertyNodeTransform()
            : this(type => true)
        {
        }

        public WireInstanceOutAroundReadPropertyNodeTransform(Func<NIType, bool> appliesToInstanceType)
        {
            AppliesToInstanceType = appliesToInstanceType;
        }

        public Func<NIType, bool> AppliesToInstanceType { get; }

        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCanceled();
        }
    }
}
