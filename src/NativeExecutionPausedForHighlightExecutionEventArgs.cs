/*
 * Exposes wire values from a native pause for execution highlighting through the base highlight
 * event args. The constructor gives the base the wire identifiers and continuation bookkeeper, and
 * value lookups go back to the same signals data object. TypedBookkeeper casts the base bookkeeper
 * back to the simple type the constructor took.
 */
using System;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Restricted.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// This class is required to be used in the specific bookkeeper pair between the Terminal <see cref="NationalInstruments.ExecutionFramework.Native.LocalNativeFunction"/>
    /// and the IDebuggableFunction <see cref="LocalNativeDebugVI"/>.
    /// </summary>
    public class NativeExecutionPausedForHighlightExecutionEventArgs : ExecutionPausedForHighlightExecutionEventArgs
    {
        /// <summary>
        /// Supplies both the identifier list given to the base and every value lookup, so the two
        /// stay consistent.
        /// </summary>
        private readonly ISignalsDataInfo _signalsDataInfo;

        internal NativeExecutionPausedForHighlightExecutionEventArgs(ISignalsDataInfo signalsDataInfo, SimpleHighlightExecutionEventBookkeeper continuationBookkeeper)
            : base(signalsDataInfo.WireIdentifiers, continuationBookkeeper)
        {
            _signalsDataInfo = signalsDataInfo;
        }

        /// <inheritdoc />
        public override Object GetNewWireValue(String wireIdentifier)
        {
            // Checks that the requested identifier is one of those given to the base before
            // reading its value.
            Core.Log.Assert(2785398423u, _signalsDataInfo.WireIdentifiers.Contains(wireIdentifier), LocalizationHelpers.NotLocalized("wireIdentifier not found:") + wireIdentifier);
            // Each call reads from the signals data object; nothing is cached here.
            return _signalsDataInfo.GetNewWireValue(wireIdentifier);
        }

        /// <see cref="ExecutionPausedForHighlightExecutionEventArgs.Bookkeeper" />
        public SimpleHighlightExecutionEventBookkeeper TypedBookkeeper => (SimpleHighlightExecutionEventBookkeeper) Bookkeeper;
    }
}
