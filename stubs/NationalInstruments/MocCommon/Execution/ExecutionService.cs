// Stand-in for the host framework's ExecutionService: the envoy service that compiles an item with its callees,
// deploys them and hands back the deployed package of the item.
using System;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.MocCommon.Execution
{
    public class ExecutionService : EnvoyService, IExecutionService
    {
        private readonly Func<IDeployedPackage> _compileAndDeploy;

        /// <param name="compileAndDeploy">Compiles the item's hierarchy and deploys it; returns the item's deployed package.</param>
        public ExecutionService(Func<IDeployedPackage> compileAndDeploy)
        {
            _compileAndDeploy = compileAndDeploy;
        }

        /// <summary>Compiles and deploys the item with its callees and waits for it; null when that failed.</summary>
        public IDeployedPackage CompileAndDeployHierarchySynchronous() => _compileAndDeploy();
    }
}
