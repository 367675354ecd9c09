using NationalInstruments.Dfir;

namespace NativeTargetExample
{
    /// <summary>
    /// buildapp &lt;spec&gt;: builds a desktop application from a build specification file through the target's compiler
    /// (the application component's root goes to the plug-in's LocalNativeApplicationCompileHandler) and prints the
    /// messages and the files built. The host's licence answers refuse the application builder: nothing is built.
    /// </summary>
    public static class BuildAppCommand
    {
        public const string Usage =
            "  buildapp <spec>                     build a desktop application from a build specification file";

        public static int Run(string[] args) => BuildAppSpec.RunCommand(args, DfirRootRuntimeType.ApplicationComponentType);
    }
}
