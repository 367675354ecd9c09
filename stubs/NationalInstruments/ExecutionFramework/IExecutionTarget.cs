// Stand-in for the host framework's IExecutionTarget: where built and deployed items run.
using System;

namespace NationalInstruments.ExecutionFramework
{
    public interface IExecutionTarget
    {
        /// <summary>
        /// Calls <paramref name="created"/> for each executable created under the compiled name in the
        /// component, and <paramref name="invalidated"/> for each one invalidated, until unregistered.
        /// </summary>
        void RegisterExecutableLifetimeManagementHandlers(string compiledName, string compiledComponentName,
            Action<IExecutable, bool> created, Action<IExecutable> invalidated);

        /// <summary>Removes handlers registered with <see cref="RegisterExecutableLifetimeManagementHandlers"/>.</summary>
        void UnregisterExecutableLifetimeManagementHandlers(string compiledName, string compiledComponentName,
            Action<IExecutable, bool> created, Action<IExecutable> invalidated);
    }
}
