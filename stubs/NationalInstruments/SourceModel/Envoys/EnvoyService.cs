// Stand-in for the host framework's envoy service (NationalInstruments.SourceModel.Envoys.EnvoyService).
using NationalInstruments.Composition;

namespace NationalInstruments.SourceModel.Envoys
{
    /// <summary>A service attached to one envoy.</summary>
    public abstract class EnvoyService
    {
        private ICompositionHost _host;

        /// <summary>The envoy this service is attached to; null before attach and after detach.</summary>
        public Envoy AssociatedEnvoy { get; private set; }

        /// <summary>The composition host: the one the service was created with, else its envoy's.</summary>
        public ICompositionHost Host
        {
            get { return _host ?? AssociatedEnvoy?.Host; }
            set { _host = value; }
        }

        internal void Attach(Envoy envoy) => OnAttached(envoy);

        internal void Detach(Envoy envoy) => OnDetach(envoy);

        protected virtual void OnAttached(Envoy associatedEnvoy)
        {
            AssociatedEnvoy = associatedEnvoy;
        }

        protected virtual void OnDetach(Envoy associatedEnvoy)
        {
            AssociatedEnvoy = null;
        }
    }
}
