using NationalInstruments.Dfir;
using NationalInstruments.Dfir.Transforms;
namespace NationalInstruments.NativeTarget.Compiler
{
    /// <inheritdoc/>
    public class VIDefineInlining : IDefineInlining
    {
        /// <inheritdoc/>
        public bool ShouldInline(MethodCall caller) => caller.ShouldInlineIntoCaller;
    }
}
