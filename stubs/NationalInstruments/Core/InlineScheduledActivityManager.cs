// Stand-in for the host framework's scheduled activity manager: runs each forked activity inline.
using System;
using System.Threading.Tasks;

namespace NationalInstruments.Core
{
    [System.ComponentModel.Composition.Export(typeof(IScheduledActivityManager))]
    public class InlineScheduledActivityManager : IScheduledActivityManager
    {
        public Task ForkActivityAsync(string name, Func<Task> activity) => activity();
    }
}
