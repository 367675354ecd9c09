using NationalInstruments.Dfir;

namespace NativeTargetExample
{
    /// <summary>
    /// buildgll &lt;spec&gt;: builds a shared library (GLL) exporting the VIs of a build specification file through the
    /// target's compiler (the GLL root goes to the plug-in's GllCompileHandler) and prints the messages and the files
    /// built. The host's licence answers refuse the application builder and the early access: nothing is built.
    /// </summary>
    public static class BuildGllCommand
    {
        public const string Usage =
            "  buildgll <spec>                     build a shared library (GLL) exporting the VIs of a build specification file";

        public static int Run(string[] args) => BuildAppSpec.RunCommand(args, DfirRootRuntimeType.GllType);
    }
}
