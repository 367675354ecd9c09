// Stand-in for the host framework's NationalInstruments.Persistence namespace, which src/ imports but takes nothing from
// (JsonSerializationHelper is in NationalInstruments.Core, where the DFIR serializer finds it too).
namespace NationalInstruments.Persistence
{
    internal static class NamespaceDoc
    {
    }
}
