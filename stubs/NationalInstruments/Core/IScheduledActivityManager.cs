// Stand-in for the host framework's IScheduledActivityManager: runs forked compile activities.
using System;
using System.Threading.Tasks;

namespace NationalInstruments.Core
{
    public interface IScheduledActivityManager
    {
        /// <summary>Starts <paramref name="activity"/> and returns the task that ends with it.</summary>
        Task ForkActivityAsync(string name, Func<Task> activity);
    }
}
