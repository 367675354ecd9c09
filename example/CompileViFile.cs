using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.DataValues;
using NationalInstruments.Dfir;
using NationalInstruments.Linking;

namespace NativeTargetExample
{
    /// <summary>
    /// A VI in the start's plain text form (README, "VI files"), read line by line. <see cref="BuildDfir"/>
    /// builds its DfirRoot with the host framework's DFIR, as the host builds DFIR from a VI's source.
    /// </summary>
    public sealed class ViFile
    {
        /// <summary>The component the start's VIs belong to.</summary>
        public const string ComponentName = "Application";

        /// <summary>
        /// Only lines the Builder replays are stored. "vi", "reentrancy" and "root" lines set
        /// properties while reading and are not kept.
        /// </summary>
        private readonly List<Line> _lines = new List<Line>();
        /// <summary>
        /// Keyed by the callee path exactly as written on the call line; the Builder looks callees
        /// up by the same text.
        /// </summary>
        private readonly Dictionary<string, ViFile> _callees = new Dictionary<string, ViFile>();

        private ViFile(string path)
        {
            Path = System.IO.Path.GetFullPath(path);
            // The default name is the file name with a .gvi extension: "add.txt" gives "add.gvi".
            // A "vi" line replaces it.
            Name = System.IO.Path.GetFileNameWithoutExtension(path) + ".gvi";
        }

        /// <summary>The full path of the file.</summary>
        public string Path { get; }

        /// <summary>The VI's name ("vi" line, else the file's name with the extension .gvi).</summary>
        public string Name { get; private set; }

        public Reentrancy Reentrancy { get; private set; }

        /// <summary>The kind of root the file gives ("root" line, see CompileRootKinds); a VI by default.</summary>
        public DfirRootRuntimeType RootKind { get; private set; } = DfirRootRuntimeType.FunctionType;

        public ExtendedQualifiedName QualifiedName => ExtendedQualifiedName.CreateDefinitionName(new QualifiedName(Name), ComponentName);

        /// <summary>The class type a type class&lt;name&gt; names (a member VI's class or a parent), else null; null for other VIs.</summary>
        public Func<string, NIType?> ClassType { get; set; }

        /// <summary>The VIs this VI calls, directly.</summary>
        public IEnumerable<ViFile> Callees => _callees.Values;

        /// <summary>This VI's callees (theirs first) and then the VI itself, each once.</summary>
        public IEnumerable<ViFile> HierarchyCalleesFirst()
        {
            var order = new List<ViFile>();
            AddCalleesFirst(order, new HashSet<ViFile>());
            return order;
        }

        /// <summary>
        /// order holds the VIs that are finished and visiting holds every VI entered. A VI that is
        /// finished returns before the visiting check, so a shared callee is added only once.
        /// Entering a VI that is in visiting but not yet finished means a cycle. The message lists
        /// every VI entered so far, not only those on the cycle.
        /// </summary>
        private void AddCalleesFirst(List<ViFile> order, HashSet<ViFile> visiting)
        {
            if (order.Contains(this))
            {
                return;
            }
            if (!visiting.Add(this))
            {
                throw new FormatException(Path + ": the VI calls itself through " + string.Join(", ", visiting.Select(v => v.Name)) + ".");
            }
            foreach (var callee in Callees)
            {
                callee.AddCalleesFirst(order, visiting);
            }
            order.Add(this);
        }

        /// <summary>Reads a VI file and the files of the VIs it calls.</summary>
        public static ViFile Read(string path) => Read(path, new Dictionary<string, ViFile>(StringComparer.Ordinal));

        /// <summary>
        /// The cache is keyed by full path, so a VI called from several files is read once and
        /// shared. A file goes into the cache before its lines are read. A call cycle therefore
        /// gets back the partly read instance instead of recursing forever, and AddCalleesFirst
        /// later reports the cycle.
        /// </summary>
        private static ViFile Read(string path, Dictionary<string, ViFile> files)
        {
            // The instance is built first only to get the normalized full path for the cache
            // lookup.
            var vi = new ViFile(path);
            if (files.TryGetValue(vi.Path, out var known))
            {
                return known;
            }
            files[vi.Path] = vi;
            int number = 0;
            foreach (var text in File.ReadAllLines(vi.Path))
            {
                number++;
                var tokens = Tokenize(text, vi.Path, number);
                if (tokens.Count == 0)
                {
                    continue;
                }
                var line = new Line(vi.Path, number, tokens);
                switch (line.Keyword)
                {
                    case "vi":
                        vi.Name = line.Arg(1);
                        continue;
                    case "reentrancy":
                        vi.Reentrancy = line.ParseEnum<Reentrancy>(1);
                        continue;
                    case "root":
                        vi.RootKind = new DfirRootRuntimeType(line.Arg(1));
                        continue;
                    case "call":
                        var calleePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(vi.Path), line.Arg(2));
                        if (!File.Exists(calleePath))
                        {
                            throw line.Error("no VI file " + calleePath);
                        }
                        // The callee is read before this line is stored, so its own callees are
                        // complete before any call on this line is replayed.
                        vi._callees[line.Arg(2)] = Read(calleePath, files);
                        break;
                }
                vi._lines.Add(line);
            }
            return vi;
        }

        /// <summary>
        /// Builds the VI's DfirRoot named <paramref name="specAndQName"/>. A called VI is built as well (under a
        /// child build spec of the same compiler) for its call node, and becomes a signature dependency of the root.
        /// </summary>
        public DfirRoot BuildDfir(SpecAndQName specAndQName)
        {
            var root = DfirRoot.Create(specAndQName);
            root.Reentrancy = Reentrancy;
            new Builder(this, root).Run();
            return root;
        }

        #region Lines

        /// <summary>
        /// Tokens are separated by whitespace. A '#' that begins a token starts a comment; a '#'
        /// inside a token is kept. Double quotes are dropped and keep whitespace inside them, so "a
        /// b"c gives the token a bc. Inside quotes a backslash is kept together with the character
        /// after it, and that character never toggles quoting: "a\"b" gives a\"b.
        /// </summary>
        private static List<string> Tokenize(string text, string path, int number)
        {
            var tokens = new List<string>();
            int i = 0;
            while (i < text.Length)
            {
                if (char.IsWhiteSpace(text[i]))
                {
                    i++;
                    continue;
                }
                if (text[i] == '#')
                {
                    break;
                }
                var token = new StringBuilder();
                bool quoted = false;
                for (; i < text.Length && (quoted || !char.IsWhiteSpace(text[i])); i++)
                {
                    if (text[i] == '"')
                    {
                        quoted = !quoted;
                    }
                    else if (quoted && text[i] == '\\' && i + 1 < text.Length)
                    {
                        token.Append(text[i]);
                        i++;
                    }
                    token.Append(text[i]);
                }
                if (quoted)
                {
                    throw new FormatException(path + ":" + number + ": a quote is not closed.");
                }
                tokens.Add(token.ToString());
            }
            return tokens;
        }

        /// <summary>
        /// One stored line of tokens. Arguments are counted from 1, after the keyword.
        /// </summary>
        private sealed class Line
        {
            public Line(string path, int number, List<string> tokens)
            {
                Path = path;
                Number = number;
                Tokens = tokens;
            }

            public string Path { get; }

            public int Number { get; }

            public List<string> Tokens { get; }

            public string Keyword => Tokens[0];

            /// <summary>
            /// A missing required argument throws with the file and line.
            /// </summary>
            public string Arg(int index) => index < Tokens.Count ? Tokens[index] : throw Error("'" + Keyword + "' needs " + index + " argument(s)");

            public string OptionalArg(int index) => index < Tokens.Count ? Tokens[index] : null;

            public T ParseEnum<T>(int index)
                where T : struct
            {
                var text = Arg(index);
                // Enum names match case-insensitively; the error lists the names that are
                // accepted.
                return Enum.TryParse(text, true, out T value) ? value
                    : throw Error("'" + text + "' is not one of " + string.Join(", ", Enum.GetNames(typeof(T))));
            }

            public FormatException Error(string message) => new FormatException(Path + ":" + Number + ": " + message + ".");
        }

        #endregion

        /// <summary>Replays the lines on a root: keeps the named nodes and the diagram each block is on.</summary>
        private sealed class Builder
        {
            private readonly ViFile _vi;
            private readonly DfirRoot _root;
            /// <summary>
            /// One namespace for the whole VI: a name is unique across all diagrams, and structures
            /// share it with nodes and terminals.
            /// </summary>
            private readonly Dictionary<string, object> _named = new Dictionary<string, object>(StringComparer.Ordinal);
            private readonly Stack<Block> _blocks = new Stack<Block>();
            private Line _line;

            public Builder(ViFile vi, DfirRoot root)
            {
                _vi = vi;
                _root = root;
            }

            /// <summary>
            /// Lines go onto the diagram of the innermost open structure, or onto the block diagram
            /// when no structure is open.
            /// </summary>
            private Diagram Diagram => _blocks.Count == 0 ? _root.BlockDiagram : _blocks.Peek().Diagram;

            public void Run()
            {
                foreach (var line in _vi._lines)
                {
                    _line = line;
                    Apply(line);
                }
                // Every structure opened by while, for, timedloop or case needs its own 'end'.
                if (_blocks.Count > 0)
                {
                    throw new FormatException(_vi.Path + ": '" + _blocks.Peek().Name + "' has no 'end'.");
                }
            }

            private void Apply(Line line)
            {
                switch (line.Keyword)
                {
                    case "control":
                    case "indicator":
                    case "inout":
                        // Tokens after the type are options: "buffer=N", plus a first other token,
                        // which is the connector pane index. "control x Int32 0 buffer=4" gives
                        // index 0 and buffer size 4. With no index the value is -1.
                        var options = line.Tokens.Skip(3).ToList();
                        var buffer = options.FirstOrDefault(o => o.StartsWith("buffer=", StringComparison.Ordinal));
                        var paneIndex = options.FirstOrDefault(o => o != buffer);
                        var item = DataItem.Create(_root, line.Arg(1), ParseType(line.Arg(2)), ParseInt(paneIndex ?? "-1"),
                            line.Keyword == "control" ? DataItemConnectorPaneConfiguration.Control
                            : line.Keyword == "indicator" ? DataItemConnectorPaneConfiguration.Indicator : DataItemConnectorPaneConfiguration.FrontPanelInputOutput);
                        if (buffer != null)
                        {
                            item.BufferSize = ParseInt(buffer.Substring("buffer=".Length));
                        }
                        // An indicator's accessor takes a value in, so its terminal is an input. A
                        // control's or inout's accessor gives a value out.
                        Name(line.Arg(1), DataAccessor.Create(Diagram, item, line.Keyword == "indicator" ? Direction.Input : Direction.Output));
                        break;
                    case "const":
                        var type = ParseType(line.Arg(2));
                        // A class-typed constant gets a null value and its value argument is never
                        // read.
                        Name(line.Arg(1), Constant.Create(Diagram, type.IsClass() ? null : ParseValue(line.Arg(3), type), type));
                        break;
                    case "prim":
                        Name(line.Arg(1), CreatePrimitive(line));
                        break;
                    case "call":
                        Name(line.Arg(1), CreateCall(_vi._callees[line.Arg(2)]));
                        break;
                    case "calllib":
                        Name(line.Arg(1), MethodCall.Create(Diagram, new NativeMethodTypeBuilder(line.Arg(2), line.Arg(3),
                            System.Runtime.InteropServices.CallingConvention.Cdecl).CreateNativeMethodType()));
                        break;
                    case "feedback":
                        // Without a loop argument the feedback node's initialization is inherited.
                        // Naming a loop puts an init border node on that loop, and the name must
                        // belong to a Loop.
                        var feedback = FeedbackInputNode.Create(Diagram, line.OptionalArg(2) == null ? InitStyle.Inherited : InitStyle.Feedback);
                        if (feedback.InitStyle == InitStyle.Feedback)
                        {
                            feedback.InitBorderNode = FeedbackInitNode.Create(Find<Loop>(line.Arg(2)));
                        }
                        Name(line.Arg(1), feedback);
                        break;
                    case "while":
                        var whileLoop = WhileLoop.Create(Diagram);
                        // With no condition argument the loop stops when the condition is true.
                        whileLoop.CreateLoopCondition(line.OptionalArg(2) == null ? LoopConditionType.StopIfTrue : line.ParseEnum<LoopConditionType>(2));
                        Open(line.Arg(1), whileLoop);
                        break;
                    case "for":
                        var forLoop = ForLoop.Create(Diagram);
                        // The count terminal is created here, so "name.N" resolves only on a for
                        // loop.
                        LoopMax.Create(forLoop);
                        Open(line.Arg(1), forLoop);
                        break;
                    case "timedloop":
                        // The alarm name comes from the loop's name. The timing source and its
                        // second setting default to the 1 kHz source and "1 kHz".
                        Open(line.Arg(1), TimedLoop.Create(Diagram, line.Arg(1) + " alarm", line.OptionalArg(2) ?? TimedLoopEnums.TimingSource1kHzName, line.OptionalArg(3) ?? "1 kHz"));
                        break;
                    case "case":
                        // The i-th selector value after the name selects diagram i. "case c 0 1"
                        // makes two diagrams, for 0 and 1.
                        var values = line.Tokens.Skip(2).ToList();
                        if (values.Count == 0)
                        {
                            throw line.Error("a case structure needs a selector value per case");
                        }
                        var caseStructure = CaseStructure.Create(Diagram, values.Count);
                        for (int i = 0; i < values.Count; i++)
                        {
                            caseStructure.Selector.AddRange(new CaseRange(ParseSelectorValue(values[i])), i);
                        }
                        Open(line.Arg(1), caseStructure);
                        break;
                    case "diagram":
                        var block = CurrentBlock<CaseStructure>();
                        int index = ParseInt(line.Arg(1));
                        if (index < 0 || index >= block.Structure.Diagrams.Count)
                        {
                            throw line.Error("the case structure has no diagram " + index);
                        }
                        // Later lines go onto that diagram until the next 'diagram' or 'end'; a
                        // new block starts on diagram 0.
                        block.Diagram = block.Structure.Diagrams[index];
                        break;
                    case "end":
                        if (_blocks.Count == 0)
                        {
                            throw line.Error("'end' without a structure");
                        }
                        _blocks.Pop();
                        break;
                    case "tunnel":
                        string direction = line.Arg(2);
                        if (direction != "in" && direction != "out")
                        {
                            throw line.Error("a tunnel is 'in' or 'out'");
                        }
                        // A tunnel goes on the innermost open structure, whatever its kind.
                        var tunnel = Tunnel.Create(CurrentBlock<Structure>().Structure, direction == "in" ? Direction.Input : Direction.Output);
                        foreach (var flag in line.Tokens.Skip(3))
                        {
                            switch (flag)
                            {
                                case "index": tunnel.IsAutoIndexed = true; break;
                                case "concat": tunnel.IsConcatenating = true; break;
                                case "cond": tunnel.IsConditional = true; break;
                                default: throw line.Error("a tunnel is 'index', 'concat' or 'cond', not '" + flag + "'");
                            }
                        }
                        Name(line.Arg(1), tunnel);
                        break;
                    case "sr":
                        Name(line.Arg(1), RightShiftRegister.Create(CurrentBlock<Loop>().Structure as Loop));
                        break;
                    case "override":
                        var overridden = Resolve(line.Arg(1));
                        var overrideType = ParseType(line.Arg(2));
                        // Without an overflow mode the override is unsafe. Giving an overflow mode
                        // also requires a quantization mode.
                        if (line.OptionalArg(3) == null)
                        {
                            overridden.OverrideUnsafe(overrideType);
                        }
                        else
                        {
                            overridden.Override(overrideType, line.ParseEnum<OverflowMode>(3), line.ParseEnum<QuantizationMode>(4));
                        }
                        break;
                    case "wire":
                        if (line.Tokens.Count < 3)
                        {
                            throw line.Error("a wire needs a source and at least one sink");
                        }
                        // The first end is the source and every later end is a sink.
                        var ends = line.Tokens.Skip(1).Select(Resolve).ToList();
                        int across = ends.FindIndex(t => t.OwningDiagram != Diagram);
                        if (across >= 0)
                        {
                            // across indexes the ends, which exclude the keyword, so +1 gives the
                            // matching token.
                            throw line.Error("'" + line.Tokens[across + 1] + "' is on another diagram: values cross a structure's border through its tunnels and terminals");
                        }
                        foreach (var sink in ends.Skip(1))
                        {
                            WiringHelpers.WireTogether(ends[0], sink);
                        }
                        break;
                    case "vi":
                    case "reentrancy":
                        break;
                    default:
                        throw line.Error("unknown line '" + line.Keyword + "'");
                }
            }

            private void Name(string name, object element)
            {
                if (_named.ContainsKey(name))
                {
                    throw _line.Error("the name '" + name + "' is taken");
                }
                _named[name] = element;
            }

            private T Find<T>(string name)
                where T : class =>
                _named.TryGetValue(name, out var element) && element is T found ? found : throw _line.Error("no " + typeof(T).Name + " named '" + name + "'");

            private void Open(string name, Structure structure)
            {
                Name(name, structure);
                _blocks.Push(new Block(name, structure));
            }

            private Block CurrentBlock<T>()
                where T : Structure =>
                _blocks.Count > 0 && _blocks.Peek().Structure is T ? _blocks.Peek() : throw _line.Error("'" + _line.Keyword + "' belongs inside a " + typeof(T).Name);

            /// <summary>
            /// A primitive by name: the DFIR class Name, NamePrimitive or NameNode with a Create(Diagram); a timing node
            /// takes its units and counter size after the name.
            /// </summary>
            private Node CreatePrimitive(Line line)
            {
                // "prim a Add" tries Add, AddPrimitive, then AddNode in the
                // NationalInstruments.Dfir namespace of Primitive's assembly. The first concrete
                // Node type found is used.
                string kind = line.Arg(2);
                var assembly = typeof(Primitive).Assembly;
                var type = new[] { kind, kind + "Primitive", kind + "Node" }
                    .Select(n => assembly.GetType("NationalInstruments.Dfir." + n))
                    .FirstOrDefault(t => t != null && typeof(Node).IsAssignableFrom(t) && !t.IsAbstract)
                    ?? throw line.Error("no primitive named '" + kind + "'");
                // Timing nodes take a TimingUnit and a TimingCounterSize, as arguments 3 and 4.
                if (typeof(TimingNodeBase).IsAssignableFrom(type))
                {
                    var timing = type.GetMethod("Create", new[] { typeof(Diagram), typeof(TimingUnit), typeof(TimingCounterSize) });
                    return (Node)timing.Invoke(null, new object[] { Diagram, line.ParseEnum<TimingUnit>(3), line.ParseEnum<TimingCounterSize>(4) });
                }
                var create = type.GetMethod("Create", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(Diagram) }, null)
                    ?? throw line.Error("the primitive '" + kind + "' is not made from a diagram alone");
                return (Node)create.Invoke(null, new object[] { Diagram });
            }

            private MethodCall CreateCall(ViFile callee)
            {
                var buildSpec = _root.BuildSpec;
                var calleeName = callee.QualifiedName;
                // The callee gets a child build spec of the same compiler. Without a target
                // compiler it reuses this root's spec, or null.
                var calleeSpec = buildSpec?.TargetCompiler?.CreateChildBuildSpec(buildSpec, calleeName) ?? buildSpec;
                // The callee's root is built again for each call line, not shared between calls.
                var calleeRoot = callee.BuildDfir(new SpecAndQName(calleeSpec, calleeName));
                var call = MethodCall.Create(Diagram, calleeRoot);
                _root.AddDependencies(call, null, new[] { new SignatureDependency(new SpecAndQName(calleeSpec, calleeName), calleeRoot.MethodType) });
                return call;
            }

            /// <summary>A terminal reference "name" or "name.part", on the diagram the line is on.</summary>
            private Terminal Resolve(string reference)
            {
                int dot = reference.IndexOf('.');
                string name = dot < 0 ? reference : reference.Substring(0, dot);
                string part = dot < 0 ? null : reference.Substring(dot + 1);
                if (!_named.TryGetValue(name, out var element))
                {
                    throw _line.Error("no node named '" + name + "'");
                }
                switch (element)
                {
                    // This case must stay first. A shift register is also a border node, and a
                    // later case would take a bare name without asking for .left or .right.
                    case RightShiftRegister shiftRegister:
                        return OnDiagram(part == "left" ? (BorderNode)shiftRegister.AssociatedLeftShiftRegister
                            : part == "right" ? shiftRegister : throw _line.Error("a shift register's ends are '" + name + ".left' and '" + name + ".right'"), reference);
                    case BorderNode borderNode when part == null:
                        return OnDiagram(borderNode, reference);
                    case Loop loop when part == "i":
                        // The loop index is created on first use, and later ".i" references reuse
                        // it.
                        var index = loop.BorderNodes.OfType<LoopIndex>().FirstOrDefault() ?? LoopIndex.Create(loop);
                        return OnDiagram(index, reference);
                    case Loop loop when part == "N":
                        return OnDiagram(loop.BorderNodes.OfType<LoopMax>().FirstOrDefault() ?? throw _line.Error("only a for loop has a count"), reference);
                    // "i" is never looked up among the timing terminals.
                    case TimedLoop loop when part != null && part != "i":
                        return TimedLoopTerminal(loop, part) ?? throw _line.Error("the timed loop has no terminal '" + part + "' on this diagram");
                    case WhileLoop loop when part == "stop":
                        return OnDiagram(loop.LoopCondition, reference);
                    case CaseStructure caseStructure when part == "selector":
                        return OnDiagram(caseStructure.Selector, reference);
                    case FeedbackInputNode feedback:
                        switch (part)
                        {
                            case "in": return feedback.InputTerminal;
                            case "out": return feedback.OutputNode.OutputTerminal;
                            // With a loop init node, ".init" is that node's terminal on the
                            // current diagram. Otherwise it is the output node's own init
                            // terminal.
                            case "init": return feedback.InitBorderNode != null ? OnDiagram(feedback.InitBorderNode, reference) : feedback.OutputNode.InitTerminal;
                            default: throw _line.Error("a feedback node's terminals are '" + name + ".in', '.out' and '.init'");
                        }
                    // Structures are left out; a bare structure name is not a terminal.
                    case Node node when !(node is Structure):
                        if (part == null)
                        {
                            // A bare name is accepted only for a node with exactly one terminal.
                            return node.Terminals.Count == 1 ? node.Terminals[0] : throw _line.Error("'" + name + "' has several terminals: name one (" + TerminalNames(node) + ")");
                        }
                        // A part is matched first by terminal name, ignoring case, then by
                        // position: "add.x", or "add.0" for the first terminal.
                        return node.Terminals.FirstOrDefault(t => string.Equals(t.Name, part, StringComparison.OrdinalIgnoreCase))
                            ?? (int.TryParse(part, out int position) && position >= 0 && position < node.Terminals.Count ? node.Terminals[position] : null)
                            ?? throw _line.Error("'" + name + "' has no terminal '" + part + "' (" + TerminalNames(node) + ")");
                }
                throw _line.Error("'" + reference + "' is not a terminal");
            }

            /// <summary>
            /// A terminal of a timed loop's timing source (left, outside) or timing statistics (left, inside) node, by
            /// name; the statistics node is made on first use.
            /// </summary>
            private Terminal TimedLoopTerminal(TimedLoop loop, string name)
            {
                // A terminal matches on name and on the current diagram. A terminal with no owning
                // diagram counts as being on its node's parent diagram.
                Terminal Find() => loop.BorderNodes.OfType<TimedLoopBorderNode>().SelectMany(b => b.Terminals)
                    .FirstOrDefault(t => t.Name == name && (t.OwningDiagram ?? t.ParentNode.ParentDiagram) == Diagram);
                // A statistics node is added only when no terminal matched and the loop has none
                // yet. Repeated lookups therefore never add a second one.
                if (Find() == null && !loop.BorderNodes.OfType<TimingStatisticsBorderNode>().Any())
                {
                    TimingStatisticsBorderNode.Create(loop);
                }
                return Find();
            }

            /// <summary>
            /// Unnamed terminals are listed by position, which is also how Resolve accepts them.
            /// </summary>
            private static string TerminalNames(Node node) => string.Join(", ", node.Terminals.Select((t, i) => t.Name ?? i.ToString(CultureInfo.InvariantCulture)));

            /// <summary>The terminal of a border node on the current diagram: outer on the structure's parent diagram, else inner.</summary>
            private Terminal OnDiagram(BorderNode borderNode, string reference)
            {
                var diagram = Diagram;
                // From the diagram the structure sits on, the outer terminal is used. From inside,
                // the inner terminal owned by the current diagram is used; each case diagram has
                // its own.
                var terminal = borderNode.ParentStructure.ParentDiagram == diagram
                    ? borderNode.OuterTerminals.FirstOrDefault()
                    : borderNode.InnerTerminals.FirstOrDefault(t => t.OwningDiagram == diagram);
                return terminal ?? throw _line.Error("'" + reference + "' has no terminal on this diagram");
            }

            #region Types and values

            private int ParseInt(string text) =>
                int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : throw _line.Error("'" + text + "' is not an integer");

            /// <summary>A type as FlattenText reads it (see README, "VI files"), or class&lt;name&gt;: the member VI's class or one it derives from.</summary>
            private NIType ParseType(string text)
            {
                // "class<Shape>" has length 12, so Substring(6, 5) gives "Shape".
                if (text.StartsWith("class<", StringComparison.Ordinal) && text.EndsWith(">", StringComparison.Ordinal))
                {
                    return _vi.ClassType?.Invoke(text.Substring(6, text.Length - 7)) ?? throw _line.Error("'" + text + "' is not this member VI's class or one it derives from");
                }
                try
                {
                    return FlattenText.ParseType(text);
                }
                catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException)
                {
                    throw _line.Error(e.Message);
                }
            }

            /// <summary>A value of <paramref name="type"/> as FlattenText reads it, a scalar in the type's own managed form.</summary>
            private object ParseValue(string text, NIType type)
            {
                try
                {
                    // The parsed value is converted to the type's managed form, so a constant
                    // holds the same kind of object as a built one.
                    return DataServices.ConvertData(FlattenText.ParseValue(text, type), type);
                }
                catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException || e is InvalidCastException)
                {
                    throw _line.Error(e.Message);
                }
            }

            private static object ParseSelectorValue(string text)
            {
                // "true" and "false" become booleans before integers are tried; anything else
                // becomes a string with surrounding quotes trimmed.
                if (bool.TryParse(text, out bool flag))
                {
                    return flag;
                }
                if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number))
                {
                    return number;
                }
                return text.Trim('"');
            }

            #endregion
        }

        /// <summary>An open structure block and the diagram its lines go on.</summary>
        private sealed class Block
        {
            public Block(string name, Structure structure)
            {
                Name = name;
                Structure = structure;
                Diagram = structure.Diagrams[0];
            }

            public string Name { get; }

            public Structure Structure { get; }

            public Diagram Diagram { get; set; }
        }
    }
}
