// Stand-in for the host framework's DFIR MethodCall: a call of a subroutine (another DfirRoot or a
// method type). Its terminals follow the callee's connector pane: one per parameter, by call index.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Linking;

namespace NationalInstruments.Dfir
{
    public class MethodCall : Node
    {
        private readonly Dictionary<Terminal, int> _callIndex = new Dictionary<Terminal, int>();
        private readonly List<NIType> _overloads = new List<NIType>();

        protected MethodCall(Diagram parentDiagram)
            : base(parentDiagram)
        {
        }

        protected MethodCall(Diagram newParentDiagram, MethodCall callToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, callToCopy, copyInfo)
        {
            Callee = callToCopy.Callee;
            TargetName = callToCopy.TargetName;
            _overloads.AddRange(callToCopy._overloads);
            ResolvedOverload = callToCopy.ResolvedOverload;
            IsCallParentMethod = callToCopy.IsCallParentMethod;
            FixedTerminals = callToCopy.FixedTerminals;
            foreach (var pair in callToCopy._callIndex)
            {
                _callIndex[copyInfo.GetMappingFor(pair.Key)] = pair.Value;
            }
        }

        /// <summary>A call of <paramref name="callee"/>: a terminal for each data item on its connector pane (indicators give outputs).</summary>
        public static MethodCall Create(Diagram parentDiagram, DfirRoot callee)
        {
            var call = new MethodCall(parentDiagram) { Callee = callee, TargetName = callee.Name };
            foreach (var item in callee.DataItems.Where(i => i.ConnectorPaneIndex >= 0).OrderBy(i => i.ConnectorPaneIndex))
            {
                var terminal = call.CreateTerminal(item.IsOutput ? Direction.Output : Direction.Input, item.DataType, item.Name);
                call._callIndex[terminal] = item.ConnectorPaneIndex;
            }
            if (!callee.MethodType.IsUnset())
            {
                call._overloads.Add(callee.MethodType);
            }
            return call;
        }

        /// <summary>A call of a method type: an input terminal for each input parameter, an output for each output parameter.</summary>
        public static MethodCall Create(Diagram parentDiagram, NIType methodType)
        {
            var call = new MethodCall(parentDiagram);
            call._overloads.Add(methodType);
            int index = 0;
            foreach (var parameter in methodType.GetParameters())
            {
                if (parameter.IsInputParameter())
                {
                    call._callIndex[call.CreateTerminal(Direction.Input, parameter.GetDataType(), parameter.GetName())] = index;
                }
                if (parameter.IsOutputParameter())
                {
                    call._callIndex[call.CreateTerminal(Direction.Output, parameter.GetDataType(), parameter.GetName())] = index;
                }
                index++;
            }
            return call;
        }

        /// <summary>A call of a native method with "error in"/"error out" terminals besides its parameters.</summary>
        public static MethodCall CreateNativeCallWithErrorTerminals(Diagram parentDiagram, NIType methodType)
        {
            var call = Create(parentDiagram, methodType);
            call.CreateTerminal(Direction.Input, PFTypes.Error, "error in");
            call.CreateTerminal(Direction.Output, PFTypes.Error, "error out");
            return call;
        }

        /// <summary>The build spec a call from <paramref name="caller"/> builds <paramref name="targetName"/> with: the caller's.</summary>
        public static BuildSpec GetTargetBuildSpec(ExtendedQualifiedName targetName, DfirRoot caller) => caller.BuildSpec;

        public Terminal ErrorInputTerminal => GetInputTerminalByName("error in");

        public Terminal ErrorOutputTerminal => GetOutputTerminalByName("error out");

        /// <summary>The called root, when the call was made from one.</summary>
        public DfirRoot Callee { get; private set; }

        public ExtendedQualifiedName TargetName { get; private set; }

        /// <summary>Whether the call is inlined into its caller: the callee root asks for it.</summary>
        public bool ShouldInlineIntoCaller => Callee?.InlineIntoCaller ?? false;

        /// <summary>Whether the callee is a VI of the source (compiled from DFIR) rather than a method type.</summary>
        public bool IsSourceBasedSubroutine => TargetName != null && TargetName.HasNonDefaultValue() && !MethodType.IsNativeMethodType();

        /// <summary>The root attribute that marks calls the target cannot make.</summary>
        public static readonly AttributeDescriptor UnsupportedTargetAttribute = new AttributeDescriptor("NationalInstruments.Dfir.MethodCall.UnsupportedTarget", true);

        public IList<NIType> Overloads => _overloads.AsReadOnly();

        public int ResolvedOverload { get; set; }

        public NIType MethodType => ResolvedOverload >= 0 && ResolvedOverload < _overloads.Count ? _overloads[ResolvedOverload] : NIType.Unset;

        public void SetOverloads(IEnumerable<NIType> overloads)
        {
            _overloads.Clear();
            _overloads.AddRange(overloads);
        }

        /// <summary>The terminal of the given connector pane index and direction, or null.</summary>
        public Terminal GetTerminalFromCallIndex(int callIndex, Direction direction) =>
            Terminals.FirstOrDefault(t => t.Direction == direction && _callIndex.TryGetValue(t, out var i) && i == callIndex);

        /// <summary>The terminal named <paramref name="name"/> (a data item name of <paramref name="callee"/>).</summary>
        public Terminal GetTerminalByUserVisibleName(string name, DfirRoot callee) => Terminals.FirstOrDefault(t => t.Name == name);

        /// <summary>The input and output terminal of a parameter of the method type (either may be null).</summary>
        public TerminalInfo GetTerminalInfo(NIType parameter)
        {
            var index = MethodType.GetParameters().ToList().IndexOf(parameter);
            return new TerminalInfo(GetTerminalFromCallIndex(index, Direction.Input), GetTerminalFromCallIndex(index, Direction.Output));
        }

        /// <summary>The parameter of the method type that <paramref name="terminal"/> passes.</summary>
        public NIType GetParameterInfo(Terminal terminal) => MethodType.GetParameters().ElementAt(_callIndex[terminal]);

        /// <summary>Whether the call is made through a VI reference rather than to a named callee.</summary>
        public virtual bool IsCalledByReference => false;

        /// <summary>Whether this is a Call Parent Method node of a class member.</summary>
        public bool IsCallParentMethod { get; set; }

        /// <summary>The number of leading terminals that are not parameters (reference and error terminals).</summary>
        public int FixedTerminals { get; set; }

        public Terminal InstanceInTerminal => GetInputTerminalByName("reference in");

        public Terminal InstanceOutTerminal => GetOutputTerminalByName("reference out");

        /// <summary>Whether <paramref name="methodType"/> is a method of a .NET class.</summary>
        public static bool IsDotNetMethodTypeHack(NIType methodType) => methodType.GetAttributeValue("DotNetMethod").Value is bool isDotNet && isDotNet;

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitMethodCall(this);

        public override Task AcceptVisitorAsync(INodeVisitor visitor) => visitor.VisitMethodCallAsync(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new MethodCall((Diagram)newParentNode, this, copyInfo);
    }
}
