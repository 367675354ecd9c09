// Stand-in for the host framework's transform scheduling: runs a list of DFIR transforms in order.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NationalInstruments.Dfir;

namespace NationalInstruments.Compiler
{
    public static class DfirTransformRunner
    {
        /// <summary>Runs each transform on <paramref name="dfirRoot"/>, one after another, awaiting the asynchronous ones.</summary>
        public static async Task ExecuteAsync(IEnumerable<IDfirTransformBase> transforms, DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            foreach (var transform in transforms)
            {
                cancellationToken.ThrowIfCanceled();
                switch (transform)
                {
                    case IAsyncDfirTransform asyncTransform:
                        await asyncTransform.ExecuteAsync(dfirRoot, cancellationToken);
                        break;
                    case IDfirTransform syncTransform:
                        syncTransform.Execute(dfirRoot, cancellationToken);
                        break;
                    default:
                        throw new ArgumentException("Not a runnable transform: " + transform.GetType().Name);
                }
            }
        }
    }
}
