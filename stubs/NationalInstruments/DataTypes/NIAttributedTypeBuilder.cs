// Stand-in for the host framework's builder of a type made from an existing one with attributes added.
namespace NationalInstruments.DataTypes
{
    public class NIAttributedTypeBuilder : NITypeBuilder
    {
        private readonly NIType _baseType;

        public NIAttributedTypeBuilder(NIType baseType)
        {
            _baseType = baseType;
        }

        public override NIType CreateType() => WithAttributes(_baseType);
    }
}
