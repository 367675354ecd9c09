/*
 * Turns runtime call stack entries into editor call stack entries. Each entry keeps its function
 * name, and its flattened call-site runtime identifier becomes the source model id of the topmost
 * source file. The list method converts every entry this way; null input gives null.
 */
namespace NationalInstruments.Restricted.NativeTarget
{
    using System.Collections.Generic;
    using System.Linq;
    using NationalInstruments.Dfir;
    using NationalInstruments.ExecutionFramework;

    internal static class CallStackExtensions
    {
        public static CallStackEditorElement ToCallStackEditorElement(this CallStackRuntimeElement callStackElement)
        {
            if (callStackElement == null)
            {
                return null;
            }

            // The call site stays null when the runtime identifier is null or empty.
            string callsite = null;
            if (!string.IsNullOrEmpty(callStackElement.CallSiteRuntimeIdentifier))
            {
                // Only the first id of the topmost source file is kept, and First throws if there
                // are none.
                callsite = SourceModelIdCollectionWrapper.ConvertFromFlattenedString(callStackElement.CallSiteRuntimeIdentifier).IdsForTopmostSourceFile.First().SourceModelId.ToString();
            }

            return new CallStackEditorElement
            {
                CallStackFunction = callStackElement.CallStackFunction,
                CallSiteEditorIdentifier = callsite
            };
        }

        public static IReadOnlyList<CallStackEditorElement> ToEditorCallStack(this IEnumerable<CallStackRuntimeElement> callStack)
        {
            if (callStack == null)
            {
                return null;
            }

            // ToList runs the conversion right away, and any null element becomes a null entry.
            return callStack.Select(element => element.ToCallStackEditorElement()).ToList();
        }
    }
}
