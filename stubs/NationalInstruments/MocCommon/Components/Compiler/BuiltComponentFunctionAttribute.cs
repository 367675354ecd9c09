// Stand-in for the host framework's attribute of a built component's root: where the built component is on disk.
namespace NationalInstruments.MocCommon.Components.Compiler
{
    public class BuiltComponentFunctionAttribute
    {
        public BuiltComponentFunctionAttribute(string pathOnDisk)
        {
            PathOnDisk = pathOnDisk;
        }

        public string PathOnDisk { get; }
    }
}
