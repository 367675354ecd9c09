// Stand-in for the runtime engine's managed wrapper: the engine stops at a node or wire.
using NationalInstruments.Restricted.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>Called by the engine when a VI stops at a node (or, when <paramref name="isNode"/> is false, a wire).</summary>
    public delegate void ShowNodeCallback(MarshallableExecutableId executableId, string sourceId, bool isNode);
}
