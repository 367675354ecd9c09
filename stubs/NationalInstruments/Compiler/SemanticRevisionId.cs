// Stand-in for the host framework's SemanticRevisionId: the revision of an item's meaning when it was compiled.
namespace NationalInstruments.Compiler
{
    public struct SemanticRevisionId
    {
        public SemanticRevisionId(long value)
        {
            Value = value;
        }

        public long Value { get; }
    }
}
