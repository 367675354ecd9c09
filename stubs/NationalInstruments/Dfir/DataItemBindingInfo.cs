// Stand-in for the host framework's DataItemBindingInfo: a binding of a data item to something outside the VI
// (a front panel control, a channel), with the moderator that carries its values.
namespace NationalInstruments.Dfir
{
    public class DataItemBindingInfo
    {
        public IDataItemBindingModerator Moderator { get; }
    }
}
