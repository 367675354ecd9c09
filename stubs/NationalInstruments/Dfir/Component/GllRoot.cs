// Stand-in for the host framework's GllRoot: what a built GLL exports: its component name and its namespaces.
namespace NationalInstruments.Dfir.Component
{
    public class GllRoot
    {
        public GllRoot(string componentName, Namespace globalNamespace)
        {
            ComponentName = componentName;
            GlobalNamespace = globalNamespace;
        }

        public string ComponentName { get; }

        public Namespace GlobalNamespace { get; }
    }
}
