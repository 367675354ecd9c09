// Stand-in for the host framework's envoy service factory (NationalInstruments.SourceModel.Envoys.EnvoyServiceFactory).
using System.ComponentModel.Composition;
using NationalInstruments.Composition;

namespace NationalInstruments.SourceModel.Envoys
{
    /// <summary>A MEF part that creates one kind of service for the envoys of its keyword.</summary>
    public abstract class EnvoyServiceFactory
    {
        [Import]
        public ICompositionHost Host { get; set; }

        protected abstract EnvoyService CreateService();

        /// <summary>Creates the service; a service made without the host gets the factory's host.</summary>
        internal EnvoyService CreateServiceForEnvoy()
        {
            EnvoyService service = CreateService();
            if (service.Host == null)
            {
                service.Host = Host;
            }
            return service;
        }
    }
}
