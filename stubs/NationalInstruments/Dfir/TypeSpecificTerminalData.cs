// Stand-in for the host framework's TypeSpecificTerminalData: the name of one terminal of a primitive.
namespace NationalInstruments.Dfir
{
    public class TypeSpecificTerminalData
    {
        public string Name { get; }
    }
}
