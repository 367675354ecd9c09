// Stand-in for the host framework's TransactionItem: one change within a model transaction.
namespace NationalInstruments.SourceModel
{
    public class TransactionItem
    {
    }
}
