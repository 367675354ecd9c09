// Stand-in for the host framework's DeclaringTypeHelper: the class a root is a member of.
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;

namespace NationalInstruments.Compiler
{
    public static class DeclaringTypeHelper
    {
        public static NIType GetDeclaringType(DfirRoot root) => root.DeclaringType;
    }
}
