// Stand-in for the host framework's MessageSeverity: how serious a message on an element is.
namespace NationalInstruments.SourceModel
{
    public enum MessageSeverity
    {
        Info,
        Warning,
        Error,
        InternalError,
    }
}
