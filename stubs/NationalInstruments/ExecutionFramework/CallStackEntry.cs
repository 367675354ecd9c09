// Stand-in for the host framework's execution framework: one VI of a running VI's call chain.
namespace NationalInstruments.ExecutionFramework
{
    /// <summary>One VI in a call chain, as the runtime engine names it.</summary>
    public class CallStackEntry
    {
        public CallStackEntry(string viName, string callerIdentifier, int cloneNumber, string compiledComponentName)
        {
            VIName = viName;
            CallerIdentifier = callerIdentifier;
            CloneNumber = cloneNumber;
            CompiledComponentName = compiledComponentName;
        }

        /// <summary>The VI's name.</summary>
        public string VIName { get; }

        /// <summary>The identifier of the node in the caller that called this VI (null at the top).</summary>
        public string CallerIdentifier { get; }

        /// <summary>0 for the VI itself, else the number of the clone that runs.</summary>
        public int CloneNumber { get; }

        public string CompiledComponentName { get; }
    }
}
