// Stand-in for the host framework's execution framework: a debug event is about to be emitted.
using System;

namespace NationalInstruments.ExecutionFramework
{
    /// <summary>
    /// A debug event (<see cref="FutureEventArgs"/>) is about to be emitted; a listener with work to do
    /// first calls <see cref="SimpleDebuggingPreEventBookkeeper.IncrementExpectedDoneMessagesCount"/>
    /// and <see cref="SimpleDebuggingPreEventBookkeeper.DoneHandlingPreEvent"/> when done.
    /// </summary>
    public class AboutToEmitDebugEventEventArgs : EventArgs
    {
        public AboutToEmitDebugEventEventArgs(EventArgs futureEventArgs, SimpleDebuggingPreEventBookkeeper bookkeeper)
        {
            FutureEventArgs = futureEventArgs;
            Bookkeeper = bookkeeper;
        }

        public EventArgs FutureEventArgs { get; }

        public SimpleDebuggingPreEventBookkeeper Bookkeeper { get; }
    }
}
