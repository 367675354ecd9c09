// Stand-in for the host framework's INativeMethodCallPreamble: adds nodes in front of Call Native Method nodes it applies to.
namespace NationalInstruments.Dfir.Transforms
{
    public interface INativeMethodCallPreamble
    {
        /// <summary>Whether the preamble applies to <paramref name="methodCall"/>.</summary>
        bool AppliesTo(MethodCall methodCall);

        /// <summary>Adds the preamble's nodes in front of <paramref name="methodCall"/>.</summary>
        void Apply(MethodCall methodCall);
    }
}
