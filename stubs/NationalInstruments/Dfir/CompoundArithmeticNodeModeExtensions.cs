// Stand-in for the host framework's CompoundArithmeticNodeModeExtensions: the resource id of the
// primitive each compound arithmetic mode performs.
namespace NationalInstruments.Dfir
{
    public static class CompoundArithmeticNodeModeExtensions
    {
        public static int ToStaticResourceId(this CompoundArithmeticNodeMode mode)
        {
            switch (mode)
            {
                case CompoundArithmeticNodeMode.Add: return 1050;
                case CompoundArithmeticNodeMode.Multiply: return 1052;
                case CompoundArithmeticNodeMode.OptBAnd: return 1061;
                case CompoundArithmeticNodeMode.OptBOr: return 1062;
                default: return 1063;
            }
        }
    }
}
