// Stand-in for the host framework's CaseSelectorRange: a selector value range and the case (diagram)
// it chooses.
namespace NationalInstruments.Dfir
{
    public class CaseSelectorRange
    {
        public CaseSelectorRange(CaseRange range, int diagramIndex)
        {
            Range = range;
            DiagramIndex = diagramIndex;
        }

        public CaseRange Range { get; }

        public int DiagramIndex { get; }
    }
}
