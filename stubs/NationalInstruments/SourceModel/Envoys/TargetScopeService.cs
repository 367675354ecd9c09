// Stand-in for the host framework's target scope: a target envoy's items, in which names resolve.
namespace NationalInstruments.SourceModel.Envoys
{
    public class TargetScopeService : ITargetScopeService
    {
        public TargetScopeService(Envoy targetEnvoy)
        {
            TargetScope = targetEnvoy;
        }

        public Envoy TargetScope { get; }

        /// <summary>The default build specification builds the whole target, so its scope is the target's.</summary>
        public ITargetScopeService GetDefaultBuildSpecScope() => this;
    }
}
