// Stand-in for the host framework's ITargetScopeService: the scope that names resolve in on a target.
namespace NationalInstruments.SourceModel.Envoys
{
    public interface ITargetScopeService
    {
        /// <summary>The target's scope: the items of the target.</summary>
        Envoy TargetScope { get; }

        /// <summary>The scope of the target's default build specification.</summary>
        ITargetScopeService GetDefaultBuildSpecScope();
    }
}
