// Stand-in for the host framework's DfirMessageHelper: keeps the messages set on DFIR elements
// (nodes, terminals, data items, roots).
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using NationalInstruments.SourceModel;

namespace NationalInstruments.Dfir
{
    public static class DfirMessageHelper
    {
        private static readonly ConditionalWeakTable<object, List<DfirMessage>> _messages = new ConditionalWeakTable<object, List<DfirMessage>>();
        private static readonly ConditionalWeakTable<DfirRoot, HashSet<string>> _changedCategories = new ConditionalWeakTable<DfirRoot, HashSet<string>>();

        public static void SetDfirMessage(object element, DfirMessage message) => _messages.GetOrCreateValue(element).Add(message);

        public static void SetDfirMessage(this Node node, DfirMessage message) => SetDfirMessage((object)node, message);

        public static void SetDfirMessage(this Terminal terminal, DfirMessage message) => SetDfirMessage((object)terminal, message);

        public static void SetDfirMessage(this DataItem dataItem, DfirMessage message) => SetDfirMessage((object)dataItem, message);

        /// <summary>Whether an error is set on the node itself.</summary>
        public static bool HasAnyErrors(this Node node) => node.GetDfirMessages().Any(m => m.IsError);

        /// <summary>Whether an error is set on the terminal.</summary>
        public static bool HasAnyErrors(this Terminal terminal) => terminal.GetDfirMessages().Any(m => m.IsError);

        public static void SetDfirMessage(this Node node, MessageSeverity severity, string category, MessageDescriptor descriptor, params object[] arguments) =>
            SetDfirMessage((object)node, new DfirMessage(severity, category, descriptor, arguments));

        /// <summary>The messages set on <paramref name="element"/>.</summary>
        public static IEnumerable<DfirMessage> GetDfirMessages(this object element) =>
            _messages.TryGetValue(element, out var list) ? list.ToList() : Enumerable.Empty<DfirMessage>();

        /// <summary>Records that messages of <paramref name="category"/> may have changed on <paramref name="root"/>.</summary>
        public static void MarkErrorCategoryChanged(this DfirRoot root, string category) => _changedCategories.GetOrCreateValue(root).Add(category);

        /// <summary>Whether any element of the root (the root, its nodes, their terminals, its data items) has an error.</summary>
        public static bool HasAnyErrors(this DfirRoot root) =>
            root.GetAllNodesIncludingSelf().SelectMany(n => new object[] { n }.Concat(n.Terminals))
                .Concat(root.DataItems).Any(e => e.GetDfirMessages().Any(m => m.IsError));
    }
}
