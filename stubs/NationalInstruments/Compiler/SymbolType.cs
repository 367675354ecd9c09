// Stand-in for the host framework's symbol kinds (NationalInstruments.Compiler).
namespace NationalInstruments.Compiler
{
    public enum SymbolType
    {
        /// <summary>A symbol the system defines; users can't change it.</summary>
        System,
    }
}
