// Stand-in for the runtime engine: reading built files (shared library exports, built VIs' connector panes).
using System.IO;

namespace NationalInstruments.NativeTarget.Runtime.Engine
{
    /// <summary>Exports that read files built earlier.</summary>
    public sealed partial class NativeEngine
    {
        public MgErr NCGReadWinLibExports(string path, out string[] undecoratedNames, out string[] decoratedNames, out int numberOfExports)
        {
            undecoratedNames = new string[0];
            decoratedNames = new string[0];
            numberOfExports = 0;
            return File.Exists(path) ? MgErr.InvalidFile : MgErr.FileNotFound;
        }

        public MgErr NCGGetConnectorPaneAndVersionInfoFromVIPath(string viPath, out System.IntPtr paramTdrPtr, out System.IntPtr ptabEltsPtr,
            out int flags, out int pattern, out int ptabNumElts, out uint majorVersion, out uint minorVersion, out bool is64Bit)
        {
            paramTdrPtr = System.IntPtr.Zero;
            ptabEltsPtr = System.IntPtr.Zero;
            flags = pattern = ptabNumElts = 0;
            majorVersion = minorVersion = 0;
            is64Bit = System.Environment.Is64BitProcess;
            return File.Exists(viPath) ? MgErr.InvalidFile : MgErr.FileNotFound;
        }
    }
}
