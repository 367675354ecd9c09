// Stand-in for the host framework's ObjectTypeInExecutionSystem: the kind of a built object in the runtime.
namespace NationalInstruments.ExecutionFramework
{
    public enum ObjectTypeInExecutionSystem
    {
        VirtualInstrument,
        Class,
        Component,
        SharedLibrary,
    }
}
