// Stand-in for the host framework's NativeMethodCallPreambleDfirTransform: applies each preamble to the Call Native
// Method nodes it applies to.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir.Transforms
{
    public class NativeMethodCallPreambleDfirTransform : IDfirTransform
    {
        private readonly List<INativeMethodCallPreamble> _preambles;

        public NativeMethodCallPreambleDfirTransform(IEnumerable<INativeMethodCallPreamble> preambles)
        {
            _preambles = preambles.ToList();
        }

        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            foreach (var call in dfirRoot.GetAllNodes().OfType<MethodCall>().Where(c => c.MethodType.IsNativeMethodType()).ToList())
            {
                foreach (var preamble in _preambles.Where(p => p.AppliesTo(call)))
                {
                    preamble.Apply(call);
                }
            }
        }
    }
}
