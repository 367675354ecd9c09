// Stand-in for the host framework's TimingNodeBase: a timing node (tick count, wait, wait until next
// multiple, loop timer) with its unit and counter size.
namespace NationalInstruments.Dfir
{
    public abstract class TimingNodeBase : Node
    {
        protected TimingNodeBase(Diagram parentDiagram, TimingUnit units, TimingCounterSize counterSize, params string[] terminalSpecs)
            : base(parentDiagram)
        {
            Units = units;
            CounterSize = counterSize;
            foreach (var spec in terminalSpecs)
            {
                var parts = spec.Split(':');
                CreateTerminal(parts[0] == "in" ? Direction.Input : Direction.Output, parts[1]);
            }
        }

        protected TimingNodeBase(Diagram newParentDiagram, TimingNodeBase nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
            Units = nodeToCopy.Units;
            CounterSize = nodeToCopy.CounterSize;
        }

        public TimingUnit Units { get; set; }

        public TimingCounterSize CounterSize { get; set; }

        public override bool CausesRuntimeSideEffects => true;

        public override bool ReliesOnRuntimeState => true;
    }
}
