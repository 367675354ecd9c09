// Stand-in for the host framework's SemanticAnalysisTools: helpers used while propagating types.
using NationalInstruments.Dfir;
using NationalInstruments.SourceModel;
using Node = NationalInstruments.Dfir.Node;

namespace NationalInstruments.Compiler.SemanticAnalysis
{
    public static class SemanticAnalysisTools
    {
        /// <summary>Gives each connected input terminal of <paramref name="node"/> the type of the terminal feeding it.</summary>
        public static void PullInputTypes(Node node)
        {
            foreach (var terminal in node.InputTerminals)
            {
                var source = terminal.GetImmediateSourceTerminal();
                if (source != null)
                {
                    terminal.DataType = source.DataType;
                }
            }
        }

        /// <summary>Sets an error on the terminal's node when the terminal is not connected; returns whether it is.</summary>
        public static bool TestRequiredTerminalConnected(Terminal terminal)
        {
            if (terminal.IsConnected)
            {
                return true;
            }
            terminal.ParentNode.SetDfirMessage(new DfirMessage(MessageSeverity.Error, BuiltInMessageCategory.Semantic,
                new MessageDescriptor("DfirErrors", "RequiredTerminalUnwired")));
            return false;
        }
    }
}
