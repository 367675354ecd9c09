// Stand-in for the host framework's DebugHostSupport: the host's debug log, which keeps the messages
// logged and tells listeners about each.
using System;
using System.Collections.Generic;

namespace NationalInstruments.Core
{
    public static class DebugHostSupport
    {
        private static readonly List<IDebugMessage> _messages = new List<IDebugMessage>();

        /// <summary>Raised for each message logged.</summary>
        public static event EventHandler<IDebugMessage> MessageLogged;

        public static void LogMessage(IDebugMessage message)
        {
            lock (_messages)
            {
                _messages.Add(message);
            }
            MessageLogged?.Invoke(null, message);
        }
    }
}
