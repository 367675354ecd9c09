// Stand-in for the host framework's TargetServices: the envoy service of a target that holds its compiler,
// deployer and execution target. The compile handler factories of the target are the target envoy's services
// bound to its keyword and those bound to every target ("AnyTarget").
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.Compiler
{
    public abstract class TargetServices : EnvoyService, ITargetCompilerServices
    {
        /// <summary>The keyword of the factories bound to every target.</summary>
        public const string AnyTargetKeyword = "AnyTarget";

        private Envoy _anyTargetEnvoy;

        public abstract TargetCompiler Compiler { get; }

        public virtual TargetDeployer DeployTarget => null;

        public virtual IExecutionTarget ExecutionTarget => null;

        /// <summary>The compile handler factories of the target: its own, then those bound to every target.</summary>
        public IEnumerable<ITargetCompileHandlerFactory> SpecializedTargetCompilerFactories
        {
            get
            {
                if (_anyTargetEnvoy == null)
                {
                    _anyTargetEnvoy = new Envoy(AssociatedEnvoy.Project, AnyTargetKeyword, AssociatedEnvoy);
                }
                return AssociatedEnvoy.QueryService<ITargetCompileHandlerFactory>()
                    .Concat(_anyTargetEnvoy.QueryService<ITargetCompileHandlerFactory>()).ToList();
            }
        }

        /// <summary>The qualified name of the target: the name of its envoy.</summary>
        public QualifiedName GetTargetQualifiedName() => new QualifiedName(AssociatedEnvoy?.Name ?? AssociatedEnvoy?.Keyword ?? string.Empty);

        /// <summary>Called when the target's name changes.</summary>
        protected virtual void TargetNameChanged(QualifiedName newTargetName)
        {
        }

        protected override void OnDetach(Envoy associatedEnvoy)
        {
            _anyTargetEnvoy?.DetachServices();
            _anyTargetEnvoy = null;
            base.OnDetach(associatedEnvoy);
        }
    }
}
