// Stand-in for the host framework's TargetCommonTypes: types that targets build from other types.
namespace NationalInstruments.DataTypes
{
    public static class TargetCommonTypes
    {
        /// <summary>A cluster of the fields of the class.</summary>
        public static NIType CreateClusterFromClassFields(NIType classType) => classType.CreateClusterFromClassFields();
    }
}
