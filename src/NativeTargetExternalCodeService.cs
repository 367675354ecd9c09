using NationalInstruments.Core;
using NationalInstruments.Compiler;
using NationalInstruments.Restricted.NativeTarget.Runtime;


using System.Collections.Generic;
using System.Linq;
using NationalInstruments.DataTypes;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.Restricted.SourceModel.Envoys;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// Compiler Services for the NativeTarget compilers.
    /// This includes the ability to translate parameters and symbol tables.
    /// </summary>
    [TargetModel("InProcessNativeDesktopTarget", typeof(NativeTargetCompilerServices), 0, typeof(IExternalCodeTarget))]
    public class NativeTargetExternalCodeService : SourceModel.Envoys.EnvoyService, IExternalCodeTarget
    {
        /// <summary>
        /// Read symbols from the library, return the coressponding 
        /// dictionary from the mangled name to original function name
        /// </summary>
        /// <param name="libraryPath"></param>
        /// <returns></returns>
        public IReadOnlyDictionary<string, string> GetExportedFunctions(string libraryPath)
        {
            string[] rawSymbols;
            string[] symbols;
            // The two arrays are expected to line up by position, each mangled name next to its
            // plain name. The library gives the plain (undecorated) names first.
            NativeCompilerLibrary.Instance.ReadSharedLibraryExports(libraryPath, out symbols, out rawSymbols);
            var rawSymbols_list = rawSymbols.ToList();
            var symbols_list = symbols.ToList();

            // Zip stops at the shorter array, so extra entries are dropped. ToDictionary throws if
            // a mangled name appears twice.
            return rawSymbols_list.Zip(symbols_list, (k, v) => new { k, v }).ToDictionary(x => x.k, x => x.v);
        }
    }
}
