// Stand-in for the host framework's NationalInstruments.LinkOrders namespace, which src/ imports but takes nothing from.
namespace NationalInstruments.LinkOrders
{
    internal static class NamespaceDoc
    {
    }
}
