// Stand-in for the host framework's RunnableExistenceDependency: an item that must be built and present to run the dependent.
namespace NationalInstruments.Compiler
{
    public class RunnableExistenceDependency
    {
        public RunnableExistenceDependency(SpecAndQName specAndQName)
        {
            SpecAndQName = specAndQName;
        }

        public SpecAndQName SpecAndQName { get; }
    }
}
