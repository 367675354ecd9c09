// Stand-in for the host framework's TargetDeployer: deploys a built package and the packages it
// depends on to a target, and records what is on the target.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NationalInstruments.ExecutionFramework
{
    /// <summary>The built package of an identity, or null when none was built.</summary>
    public delegate IBuiltPackage GetBuiltPackage(IRuntimeEntityIdentity identity);

    /// <summary>The deployer of the target with the given identity.</summary>
    public delegate TargetDeployer GetTargetDeployer(string targetIdentity);

    /// <summary>
    /// Deploys packages: <see cref="DeployAsync"/> takes the package and its dependencies
    /// (dependencies first), lets the derived deployer reorder them, prepares and then deploys each.
    /// </summary>
    public abstract class TargetDeployer : IDisposable
    {
        private readonly GetBuiltPackage _getBuiltPackage;
        private readonly Dictionary<string, IBuiltPackage> _itemsOnTarget = new Dictionary<string, IBuiltPackage>();

        protected TargetDeployer(GetBuiltPackage getBuiltPackageDelegate, GetTargetDeployer getTargetDeployer)
        {
            _getBuiltPackage = getBuiltPackageDelegate;
            GetTargetDeployerDelegate = getTargetDeployer;
        }

        protected GetTargetDeployer GetTargetDeployerDelegate { get; }

        /// <summary>Deploys <paramref name="package"/> with its dependencies; gives the deployed top-level package.</summary>
        public async Task<IDeployedPackage> DeployAsync(IBuiltPackage package)
        {
            var packages = ReorderPackagesToDeploy(ComputePackagesToDeploy(package, _getBuiltPackage)).ToList();
            foreach (var each in packages)
            {
                await PrepareToDeploySinglePackageAsync(each, each == package);
            }
            IDeployedPackage topLevel = null;
            foreach (var each in packages)
            {
                var deployed = await DeploySinglePackageAsync(each, each == package);
                if (each == package)
                {
                    topLevel = deployed;
                }
            }
            return topLevel;
        }

        /// <summary>Unloads what was deployed under <paramref name="runtimeName"/>.</summary>
        public void Unload(string runtimeName, string editorName) => UnloadCore(runtimeName, editorName);

        /// <summary>The package and every package it depends on, each once, dependencies before their dependents.</summary>
        protected virtual ICollection<IBuiltPackage> ComputePackagesToDeploy(IBuiltPackage package, GetBuiltPackage getBuiltPackage)
        {
            var result = new List<IBuiltPackage>();
            var seen = new HashSet<string>();
            AddWithDependencies(package, getBuiltPackage, result, seen);
            return result;
        }

        private static void AddWithDependencies(IBuiltPackage package, GetBuiltPackage getBuiltPackage, List<IBuiltPackage> result, HashSet<string> seen)
        {
            if (!seen.Add(package.RuntimeEntityIdentity.RuntimeName))
            {
                return;
            }
            foreach (var dependency in package.GetDependencies() ?? Enumerable.Empty<IRuntimeEntityIdentity>())
            {
                var built = getBuiltPackage?.Invoke(dependency);
                if (built == null)
                {
                    throw new DeployFailedException("No built package for " + dependency.RuntimeName);
                }
                AddWithDependencies(built, getBuiltPackage, result, seen);
            }
            result.Add(package);
        }

        public virtual IEnumerable<IBuiltPackage> ReorderPackagesToDeploy(ICollection<IBuiltPackage> packages) => packages;

        public virtual Task PrepareToDeploySinglePackageAsync(IBuiltPackage package, bool isTopLevel) => Task.FromResult(0);

        public abstract Task<IDeployedPackage> DeploySinglePackageAsync(IBuiltPackage package, bool isTopLevel);

        protected virtual void UnloadCore(string runtimeName, string editorName)
        {
            RemoveItemFromTarget(runtimeName);
        }

        /// <summary>Records that <paramref name="package"/> is on the target under <paramref name="runtimeName"/>.</summary>
        protected void AddItemToTarget(IBuiltPackage package, string runtimeName)
        {
            lock (_itemsOnTarget)
            {
                _itemsOnTarget[runtimeName] = package;
            }
        }

        /// <summary>True when this same package is recorded on the target under <paramref name="runtimeName"/>.</summary>
        protected bool IsItemPresentOnTarget(IBuiltPackage package, string runtimeName)
        {
            lock (_itemsOnTarget)
            {
                return _itemsOnTarget.TryGetValue(runtimeName, out var recorded) && Equals(recorded, package);
            }
        }

        protected void RemoveItemFromTarget(string runtimeName)
        {
            lock (_itemsOnTarget)
            {
                _itemsOnTarget.Remove(runtimeName);
            }
        }

        protected void ClearItemsOnTarget()
        {
            lock (_itemsOnTarget)
            {
                _itemsOnTarget.Clear();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
