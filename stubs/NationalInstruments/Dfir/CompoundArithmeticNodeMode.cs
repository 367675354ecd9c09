// Stand-in for the host framework's CompoundArithmeticNodeMode: the operation of a compound arithmetic node.
namespace NationalInstruments.Dfir
{
    public enum CompoundArithmeticNodeMode
    {
        Add,
        Multiply,
        OptBAnd,
        OptBOr,
        OptBXOr,
    }
}
