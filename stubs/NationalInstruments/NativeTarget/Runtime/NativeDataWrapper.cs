// Stand-in for the runtime engine's managed side: a value kept in the engine's own data form, handed to a binding
// moderator without converting it to a CLR value.
namespace NationalInstruments.NativeTarget.Runtime
{
    public class NativeDataWrapper
    {
    }
}
