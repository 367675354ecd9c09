// Stand-in for the host framework's IDebugMessage: a message for the host's debug log.
namespace NationalInstruments.Core
{
    public interface IDebugMessage
    {
    }
}
