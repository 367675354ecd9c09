// Stand-in for the host framework's DfirTransformSchedulerHelper: runs the transform list on each root, one root
// after another (the host schedules them in parallel).
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Core;

namespace NationalInstruments.Dfir.Transforms
{
    public static class DfirTransformSchedulerHelper
    {
        public static async Task ApplyTransformsAsync(IEnumerable<DfirRoot> dfirRoots, IEnumerable<IDfirTransformBase> transforms,
            CompileCancellationToken cancellationToken, ProgressToken progressToken, IScheduledActivityManager scheduledActivityManager)
        {
            var transformList = transforms.ToList();
            foreach (var dfirRoot in dfirRoots)
            {
                await DfirTransformRunner.ExecuteAsync(transformList, dfirRoot, cancellationToken);
            }
        }
    }
}
