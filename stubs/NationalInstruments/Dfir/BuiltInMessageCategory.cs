// Stand-in for the host framework's BuiltInMessageCategory: the categories of DFIR messages.
namespace NationalInstruments.Dfir
{
    public static class BuiltInMessageCategory
    {
        public const string Semantic = "Semantic";
    }
}
