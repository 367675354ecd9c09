// Stand-in for the host framework's TargetServices: the envoy service of a target that holds its compiler,
// deployer and execution target. The compile handler factories of the target are the target envoy's services
// bound to its keyword and those bound to every target ("AnyTarget").
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.SourceModel;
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

        /// <summary>The deployer of the target named <paramref name="targetIdentity"/>: this target's, the only one here.</summary>
        public TargetDeployer GetTargetDeployer(string targetIdentity) =>
            targetIdentity == GetTargetQualifiedName().ToString() || targetIdentity == (Compiler as DelegatingTargetCompiler)?.TargetName.ToString() ? DeployTarget : null;

        /// <summary>Whether the item of that name belongs to a component used by reference.</summary>
        public bool IsAssociatedWithByReferenceRoot(QualifiedName itemName) =>
            AssociatedEnvoy != null && AssociatedEnvoy.Resolve(itemName).Any(e => e.GetOwningComponentDefinitionEnvoy()?.IsByReference == true);

        protected virtual void ModelPropertyChanged(Element modelElement, string propertyName, TransactionItem transactionItem)
        {
        }

        protected virtual void ComponentAdded(Element owner, Element newComponent, int insertedAtIndex, TransactionItem transactionItem)
        {
        }

        protected virtual void ComponentRemoved(Element owner, Element oldComponent, TransactionItem transactionItem)
        {
        }

        /// <summary>Returns whether the service stays attached once the element left the model.</summary>
        protected virtual bool ModelDetached(Element modelElement) => true;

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
