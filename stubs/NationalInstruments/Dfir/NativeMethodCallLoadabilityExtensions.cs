// Stand-in for the host framework's check that the library a Call Native Method node calls can be loaded:
// the library file must exist (at its rooted path, or in the given folder); otherwise the node gets an error.
using System.IO;
using System.Runtime.CompilerServices;
using NationalInstruments.DataTypes;
using NationalInstruments.SourceModel;

namespace NationalInstruments.Dfir
{
    public static class NativeMethodCallLoadabilityExtensions
    {
        public static readonly MessageDescriptor LibraryNotFound = new MessageDescriptor("DfirErrors", "NativeLibraryNotFound");

        private static readonly ConditionalWeakTable<MethodCall, object> _checked = new ConditionalWeakTable<MethodCall, object>();

        /// <summary>Whether the call's library was checked already.</summary>
        public static bool IsLoadableChecked(this MethodCall methodCall) => _checked.TryGetValue(methodCall, out _);

        /// <summary>Checks that the library of <paramref name="nativeMethodType"/> exists; sets an error on the call when not.</summary>
        public static bool LibraryIsLoadable(this MethodCall methodCall, NIType nativeMethodType, DirectoryInfo searchDirectory)
        {
            _checked.Remove(methodCall);
            _checked.Add(methodCall, true);
            var libraryPath = NativeMethodType.GetLibraryPathWithWildcardsResolved(nativeMethodType) ?? string.Empty;
            if (!Path.IsPathRooted(libraryPath) && searchDirectory != null)
            {
                libraryPath = Path.Combine(searchDirectory.FullName, libraryPath);
            }
            if (File.Exists(libraryPath))
            {
                return true;
            }
            methodCall.SetDfirMessage(MessageSeverity.Error, BuiltInMessageCategory.Semantic, LibraryNotFound, libraryPath);
            return false;
        }
    }
}
