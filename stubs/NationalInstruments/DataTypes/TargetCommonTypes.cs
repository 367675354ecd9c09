// Stand-in for the host framework's TargetCommonTypes: types targets build from other types.
namespace NationalInstruments.DataTypes
{
    public static class TargetCommonTypes
    {
        /// <summary>The class every class derives from.</summary>
        public static readonly NIType GObject = new NIClassBuilder(NITypeQueryExtensions.GObjectClassName, false).CreateType();

        /// <summary>A cluster of the class's fields.</summary>
        public static NIType CreateClusterFromClassFields(NIType classType) => classType.CreateClusterFromClassFields();
    }
}
