using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// A built application component deployed to the local target: the application on disk that
    /// runs it, known by its editor and runtime names.
    /// </summary>
    public sealed class LocalApplicationComponentExecutable : IExecutable
    {
        /// <summary>
        /// Creates the executable of a deployed application component.
        /// </summary>
        /// <param name="applicationPath">The path of the built application.</param>
        /// <param name="editorName">The name the editor knows the component by.</param>
        /// <param name="runtimeName">The name the runtime knows the component by.</param>
        /// <param name="target">The target it was deployed to.</param>
        public LocalApplicationComponentExecutable(string applicationPath, string editorName, string runtimeName, LocalNativeExecutionTarget target)
        {
            ApplicationPath = applicationPath;
            CompiledName = editorName;
            RuntimeName = runtimeName;
            ExecutionTarget = target;
        }

        /// <summary>
        /// The path of the built application.
        /// </summary>
        public string ApplicationPath { get; }

        /// <summary>
        /// The editor name of the component.
        /// </summary>
        public string CompiledName { get; }

        /// <summary>
        /// The runtime name of the component.
        /// </summary>
        public string RuntimeName { get; }

        /// <summary>
        /// The component part of the runtime name.
        /// </summary>
        public string CompiledComponentName => RuntimeNameHelper.GetComponentNameFromRuntimeString(RuntimeName);

        /// <summary>
        /// The target the component was deployed to.
        /// </summary>
        public IExecutionTarget ExecutionTarget { get; }
    }
}
