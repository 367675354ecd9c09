// Stand-in for the host framework's IPropertyNodeDecomposition: decomposes property nodes of some instance types.
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir.Transforms
{
    public interface IPropertyNodeDecomposition
    {
        bool CanDecomposeInstanceDataType(NIType instanceDataType);
    }
}
