// Stand-in for the runtime engine: reading built files (shared library exports, built VIs' connector panes).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace NationalInstruments.NativeTarget.Runtime.Engine
{
    /// <summary>Exports that read files built earlier.</summary>
    public sealed partial class NativeEngine
    {
        /// <summary>
        /// Reads the names a Windows shared library (a PE file) exports, in the order of its export
        /// name table: each as decorated in the file, and undecorated ("_f@8", "@f@8" and "?f@@..."
        /// become "f"). An ELF shared object's defined dynamic functions are read with binutils' nm, in its
        /// symbol table order: as in the file, and demangled (nm -C).
        /// </summary>
        public MgErr NCGReadWinLibExports(string path, out string[] undecoratedNames, out string[] decoratedNames, out int numberOfExports)
        {
            undecoratedNames = new string[0];
            decoratedNames = new string[0];
            numberOfExports = 0;
            if (!File.Exists(path))
            {
                return MgErr.FileNotFound;
            }
            byte[] file = File.ReadAllBytes(path);
            if (file.Length > 4 && file[0] == 0x7F && file[1] == 'E' && file[2] == 'L' && file[3] == 'F')
            {
                decoratedNames = ReadElfExportNames(path, false);
                undecoratedNames = ReadElfExportNames(path, true);
                numberOfExports = decoratedNames.Length;
                return undecoratedNames.Length == numberOfExports ? MgErr.NoError : MgErr.InvalidFile;
            }
            try
            {
                decoratedNames = ReadPEExportNames(file);
            }
            catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is InvalidDataException)
            {
                return MgErr.InvalidFile;
            }
            undecoratedNames = decoratedNames.Select(Undecorate).ToArray();
            numberOfExports = decoratedNames.Length;
            return MgErr.NoError;
        }

        private static string[] ReadElfExportNames(string path, bool demangle)
        {
            var start = new ProcessStartInfo("nm", "-D -p --defined-only " + (demangle ? "-C " : string.Empty) + "\"" + path + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var nm = Process.Start(start))
            {
                string output = nm.StandardOutput.ReadToEnd();
                nm.WaitForExit();
                // Each line: value, type, name (which may hold spaces when demangled); T and W are functions.
                return output.Split('\n').Select(line => line.Split(new[] { ' ' }, 3))
                    .Where(parts => parts.Length == 3 && (parts[1] == "T" || parts[1] == "W"))
                    .Select(parts => parts[2].TrimEnd('\r')).ToArray();
            }
        }

        private static string[] ReadPEExportNames(byte[] file)
        {
            int header = BitConverter.ToInt32(file, 0x3C);
            if (file[0] != 'M' || file[1] != 'Z' || BitConverter.ToUInt32(file, header) != 0x00004550)
            {
                throw new InvalidDataException("Not a PE file.");
            }
            int sectionCount = BitConverter.ToUInt16(file, header + 6);
            int optionalHeaderSize = BitConverter.ToUInt16(file, header + 20);
            int optionalHeader = header + 24;
            int directories = optionalHeader + (BitConverter.ToUInt16(file, optionalHeader) == 0x20B ? 112 : 96);
            int exportRva = BitConverter.ToInt32(file, directories);
            if (exportRva == 0)
            {
                return new string[0];
            }
            int sections = optionalHeader + optionalHeaderSize;
            Func<int, int> offsetOf = rva =>
            {
                for (int i = 0; i < sectionCount; i++)
                {
                    int section = sections + 40 * i;
                    int virtualAddress = BitConverter.ToInt32(file, section + 12);
                    int size = Math.Max(BitConverter.ToInt32(file, section + 8), BitConverter.ToInt32(file, section + 16));
                    if (rva >= virtualAddress && rva < virtualAddress + size)
                    {
                        return rva - virtualAddress + BitConverter.ToInt32(file, section + 20);
                    }
                }
                throw new InvalidDataException("An address lies in no section.");
            };
            int exports = offsetOf(exportRva);
            int nameCount = BitConverter.ToInt32(file, exports + 24);
            int names = offsetOf(BitConverter.ToInt32(file, exports + 32));
            var result = new string[nameCount];
            for (int i = 0; i < nameCount; i++)
            {
                int name = offsetOf(BitConverter.ToInt32(file, names + 4 * i));
                int end = Array.IndexOf(file, (byte)0, name);
                result[i] = Encoding.ASCII.GetString(file, name, end - name);
            }
            return result;
        }

        private static string Undecorate(string name)
        {
            if (name.StartsWith("?", StringComparison.Ordinal))
            {
                int end = name.IndexOf('@');
                return end > 1 ? name.Substring(1, end - 1) : name;
            }
            if ((name.StartsWith("_", StringComparison.Ordinal) || name.StartsWith("@", StringComparison.Ordinal)) && name.LastIndexOf('@') > 0)
            {
                string rest = name.Substring(1, name.LastIndexOf('@') - 1);
                return name.Substring(name.LastIndexOf('@') + 1).All(char.IsDigit) ? rest : name;
            }
            return name;
        }

        public MgErr NCGGetConnectorPaneAndVersionInfoFromVIPath(string viPath, out System.IntPtr paramTdrPtr, out System.IntPtr ptabEltsPtr,
            out int flags, out int pattern, out int ptabNumElts, out uint majorVersion, out uint minorVersion, out bool is64Bit)
        {
            paramTdrPtr = System.IntPtr.Zero;
            ptabEltsPtr = System.IntPtr.Zero;
            flags = pattern = ptabNumElts = 0;
            majorVersion = minorVersion = 0;
            is64Bit = System.Environment.Is64BitProcess;
            // This stub never parses the VI. An existing file gives InvalidFile with zeroed
            // outputs and is64Bit taken from this process. The engine's export reads the file's
            // connector pane and version.
            return File.Exists(viPath) ? MgErr.InvalidFile : MgErr.FileNotFound;
        }
    }
}
