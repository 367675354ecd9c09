// Stand-in for the host framework's DfirMessage: a message (error, warning) set on a DFIR element.
using System.Linq;
using NationalInstruments.SourceModel;

namespace NationalInstruments.Dfir
{
    public class DfirMessage
    {
        public DfirMessage(MessageSeverity severity, string category, MessageDescriptor descriptor, params object[] arguments)
        {
            Severity = severity;
            Category = category;
            Descriptor = descriptor;
            Arguments = arguments ?? new object[0];
        }

        public MessageSeverity Severity { get; }

        public string Category { get; }

        public MessageDescriptor Descriptor { get; }

        public object[] Arguments { get; }

        public bool IsError => Severity == MessageSeverity.Error || Severity == MessageSeverity.InternalError;

        public override string ToString() =>
            string.Format("{0} [{1}] {2}{3}", Severity, Category, Descriptor,
                Arguments.Length == 0 ? string.Empty : " (" + string.Join(", ", Arguments.Select(a => a?.ToString())) + ")");
    }
}
