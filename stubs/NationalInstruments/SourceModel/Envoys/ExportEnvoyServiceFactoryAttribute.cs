// Stand-in for the host framework's export of envoy service factories
// (NationalInstruments.SourceModel.Envoys.ExportEnvoyServiceFactoryAttribute).
using System;
using System.ComponentModel.Composition;

namespace NationalInstruments.SourceModel.Envoys
{
    /// <summary>Exports an <see cref="EnvoyServiceFactory"/> with the type of service it creates (metadata "ServiceType").</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ExportEnvoyServiceFactoryAttribute : ExportAttribute
    {
        public ExportEnvoyServiceFactoryAttribute(Type serviceType)
            : base(typeof(EnvoyServiceFactory))
        {
            ServiceType = serviceType;
        }

        public Type ServiceType { get; }
    }
}
