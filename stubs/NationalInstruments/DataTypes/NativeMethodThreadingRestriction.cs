// Stand-in for the host framework's NativeMethodThreadingRestriction: which thread may call a native method.
namespace NationalInstruments.DataTypes
{
    public enum NativeMethodThreadingRestriction
    {
        AnyThread,
        UserInterfaceThread,
        TargetedNativeThreadGroupOnly,
    }
}
