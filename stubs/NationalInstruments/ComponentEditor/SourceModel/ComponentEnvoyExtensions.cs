// Stand-in for the host framework's component queries on a target envoy.
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.ComponentEditor.SourceModel
{
    public static class ComponentEnvoyExtensions
    {
        /// <summary>Whether <paramref name="componentName"/> names the default component.</summary>
        public static bool IsDefaultComponent(this Envoy targetEnvoy, string componentName) =>
            componentName == DefaultComponentHelpers.DefaultComponentName.Last;

        /// <summary>The name a component has while it is edited; the stand-in edits components under their own names.</summary>
        public static string ConstructInEditComponentName(this Envoy targetEnvoy, string componentName) => componentName;
    }
}
