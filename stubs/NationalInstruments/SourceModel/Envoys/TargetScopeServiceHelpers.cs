// Stand-in for the host framework's TargetScopeServiceHelpers: questions about target scopes.
namespace NationalInstruments.SourceModel.Envoys
{
    public static class TargetScopeServiceHelpers
    {
        /// <summary>True for the envoy of a target itself: the envoy whose target scope it is.</summary>
        public static bool IsTargetScopingEnvoy(Element element) =>
            element is Envoy envoy && envoy.GetTargetScopeService().TargetScope == envoy;
    }
}
