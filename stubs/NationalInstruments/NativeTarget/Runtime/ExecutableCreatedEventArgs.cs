// Stand-in for the runtime engine's managed side: the runtime created an executable by itself (a clone).
using System;

namespace NationalInstruments.NativeTarget.Runtime
{
    public class ExecutableCreatedEventArgs : EventArgs
    {
        public ExecutableCreatedEventArgs(NativeTopLevelPanelExecutable executable, bool isClone)
        {
            Executable = executable;
            IsClone = isClone;
        }

        public NativeTopLevelPanelExecutable Executable { get; }

        public bool IsClone { get; }
    }
}
