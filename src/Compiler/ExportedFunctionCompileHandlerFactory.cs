/*
 * Builds the exported-function compile handler for a given parent compiler and scheduled activity
 * manager.
 */
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Host process exported function compile handler factory.
    /// </summary>
    internal sealed class ExportedFunctionCompileHandlerFactory : EnvoyService, ITargetCompileHandlerFactory
    {
        /// <inheritdoc/>
        public TargetCompileHandler Create(DelegatingTargetCompiler parent, IScheduledActivityManager scheduledActivityManager)
        {
            // The parent is cast to NativeTargetCompiler, so any other parent type throws
            // InvalidCastException.
            return new ExportedFunctionCompileHandler((NativeTargetCompiler)parent, scheduledActivityManager);
        }
    }
}
