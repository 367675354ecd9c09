using NationalInstruments.DataTypes;
using NationalInstruments.Linking;
using System.Threading.Tasks;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// returns a compiled signature
    /// </summary>
    /// <param name="name"></param>
    /// <param name="signature"></param>
    /// <returns></returns>
    internal delegate Task<NativeCompileSignature> GetCompileSignature(ExtendedQualifiedName name, NIType signature);
}
