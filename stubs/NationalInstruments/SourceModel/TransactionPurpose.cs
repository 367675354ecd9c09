// Stand-in for the host framework's TransactionPurpose: why a model transaction is made.
namespace NationalInstruments.SourceModel
{
    public enum TransactionPurpose
    {
        User,
        Show,
        NonUser,
    }
}
