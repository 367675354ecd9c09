// Stand-in for the host framework's parser error (NationalInstruments.SourceModel.Persistence).
using System;

namespace NationalInstruments.SourceModel.Persistence
{
    public class XmlParserException : Exception
    {
        public XmlParserException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
