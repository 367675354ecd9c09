// Stand-in for the host framework's access to an envoy's target scope: the scope of the target the envoy is under.
namespace NationalInstruments.SourceModel.Envoys
{
    public static class TargetScopeEnvoyExtensions
    {
        /// <summary>The scope of the topmost envoy above <paramref name="envoy"/> (the target), or of the envoy itself.</summary>
        public static ITargetScopeService GetTargetScopeService(this Envoy envoy)
        {
            var target = envoy;
            while (target.Parent != null && target.Parent.Keyword != Compiler.TargetServices.AnyTargetKeyword)
            {
                target = target.Parent;
            }
            return new TargetScopeService(target);
        }
    }
}
