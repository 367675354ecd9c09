// Stand-in for the host framework's LoopConditionType: how a while loop's condition stops it.
namespace NationalInstruments.Dfir
{
    public enum LoopConditionType
    {
        WhileLoop,
        StopIfTrue,
    }
}
