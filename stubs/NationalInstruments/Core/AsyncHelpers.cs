// Stand-in for the host framework's AsyncHelpers.
using System.Threading.Tasks;

namespace NationalInstruments.Core
{
    public static class AsyncHelpers
    {
        public static readonly Task CompletedTask = Task.FromResult(0);
    }
}
