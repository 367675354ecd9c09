// Stand-in for the host framework's RunnableExistenceDependencyEntry: a runnable dependency as recorded in a cache entry.
namespace NationalInstruments.Compiler
{
    public class RunnableExistenceDependencyEntry
    {
        public RunnableExistenceDependencyEntry(RunnableExistenceDependency dependency, DependencyStatus status)
        {
            Dependency = dependency;
            Status = status;
        }

        public RunnableExistenceDependency Dependency { get; }

        public DependencyStatus Status { get; }
    }
}
