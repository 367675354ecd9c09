// Stand-in for the host framework's TargetCommonTypes: types targets build from other types.
namespace NationalInstruments.DataTypes
{
    public static class TargetCommonTypes
    {
        /// <summary>A cluster of the class's fields.</summary>
        public static NIType CreateClusterFromClassFields(NIType classType) => classType.CreateClusterFromClassFields();
    }
}
