// Stand-in for the host framework's scheduled activity manager: runs each forked activity inline.
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace NationalInstruments.Core
{
    [Export(typeof(IScheduledActivityManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class InlineScheduledActivityManager : IScheduledActivityManager
    {
        public Task ForkActivityAsync(string name, Func<Task> activity) => activity();
    }
}
