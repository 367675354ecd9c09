// Stand-in for the runtime engine's managed side: how a compiled VI stores one data item's value.
namespace NationalInstruments.NativeTarget.Runtime
{
    public interface INativeDataItemStorage
    {
        /// <summary>True when the item's value is kept in a buffer the panel reads.</summary>
        bool IsBuffered { get; }
    }
}
