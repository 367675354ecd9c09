using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// A class loaded into the runtime engine of this process. It is known to the editor by its
    /// editor name and to the engine by its runtime name; disposing it closes the class's reference
    /// in the engine.
    /// </summary>
    public sealed class LocalNativeExecutableType : NativeExecutable
    {
        /// <summary>
        /// Creates the executable of a class that has been loaded into <paramref name="context"/>.
        /// </summary>
        /// <param name="target">The target the class was loaded by.</param>
        /// <param name="dispatcher">The dispatcher of the target's UI thread.</param>
        /// <param name="editorName">The name the editor knows the class by.</param>
        /// <param name="runtimeName">The name the engine knows the class by.</param>
        /// <param name="context">The engine context the class is loaded in.</param>
        public LocalNativeExecutableType(LocalNativeExecutionTarget target, PlatformDispatcher dispatcher, string editorName, string runtimeName, NativeLVContext context)
            : base(target, dispatcher, editorName, runtimeName, context)
        {
        }

        /// <summary>
        /// Closes the class's reference in the engine; a failure is logged, since the class is
        /// going away anyway.
        /// </summary>
        protected override void DisposeCore()
        {
            MgErr error = NativeExecutionLibrary.Instance.UnloadClass(RuntimeName, LVContext);
            if (error != MgErr.MgNoErr)
            {
                Log.ReportError(0u, string.Format("Unloading the class {0} failed with error {1}.".NotLocalized(), RuntimeName, error));
            }
            base.DisposeCore();
        }
    }
}
