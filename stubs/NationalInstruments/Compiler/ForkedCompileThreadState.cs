// Stand-in for the host framework's ForkedCompileThreadState: a compile thread state forked for one parallel task.
using System;

namespace NationalInstruments.Compiler
{
    public class ForkedCompileThreadState : CompileThreadState, IDisposable
    {
        public ForkedCompileThreadState(CompileThreadState parent)
        {
            Parent = parent;
        }

        public CompileThreadState Parent { get; }

        public bool IsDisposed { get; private set; }

        public void Dispose() => IsDisposed = true;
    }
}
