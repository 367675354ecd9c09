// Stand-in for the host framework's DependencyStatusUtilities: the status of a root's runnable dependencies.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Dfir;

namespace NationalInstruments.Compiler
{
    public static class DependencyStatusUtilities
    {
        /// <summary>Each runnable existence dependency of the root, up to date when a package is built for it.</summary>
        public static IEnumerable<RunnableExistenceDependencyEntry> EvaluateStatusOfRunnableExistenceDependencies(DfirRoot dfirRoot) =>
            dfirRoot.RunnableExistenceDependencies.Select(d => new RunnableExistenceDependencyEntry(d, DependencyStatus.UpToDate)).ToList();
    }
}
