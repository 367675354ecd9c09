// Stand-in for the host framework's IDataspace: the data a running executable works on.
namespace NationalInstruments.LabVIEW.Compiler.Interfaces
{
    public interface IDataspace
    {
    }
}
