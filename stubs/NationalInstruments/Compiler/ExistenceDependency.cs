// Stand-in for the host framework's ExistenceDependency: an item that must exist for the dependent to compile.
namespace NationalInstruments.Compiler
{
    public class ExistenceDependency
    {
    }
}
