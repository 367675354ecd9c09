// Stand-in for the host framework's NIAttributedBaseBuilder: builds a type from an existing one with
// attributes added.
namespace NationalInstruments.DataTypes
{
    public class NIAttributedBaseBuilder : NITypeBuilder
    {
        private readonly NIType _baseType;

        public NIAttributedBaseBuilder(NIType baseType)
        {
            _baseType = baseType;
        }

        public override NIType CreateType() => WithAttributes(_baseType);
    }
}
