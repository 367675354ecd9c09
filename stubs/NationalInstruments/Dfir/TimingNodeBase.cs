// Stand-in for the host framework's TimingNodeBase: a timing node (tick count, wait, wait until next
// multiple, loop timer) with its unit and counter size.
using NationalInstruments.DataTypes;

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
                CreateTerminal(parts[0] == "in" ? Direction.Input : Direction.Output, CounterType(counterSize), parts[1]);
            }
        }

        protected TimingNodeBase(Diagram newParentDiagram, TimingNodeBase nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
            Units = nodeToCopy.Units;
            CounterSize = nodeToCopy.CounterSize;
        }

        /// <summary>The type of a timing node's times: an unsigned integer of its counter size.</summary>
        private static NIType CounterType(TimingCounterSize counterSize) =>
            counterSize == TimingCounterSize.Bits8 ? PFTypes.UInt8 : counterSize == TimingCounterSize.Bits16 ? PFTypes.UInt16 : PFTypes.UInt32;

        public TimingUnit Units { get; set; }

        public TimingCounterSize CounterSize { get; set; }

        public override bool CausesRuntimeSideEffects => true;

        public override bool ReliesOnRuntimeState => true;
    }
}
