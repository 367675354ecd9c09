/*
 * Native-target deployer that hands its build-package and deployer lookup delegates to the base
 * TargetDeployer.
 */
using System.Collections.Generic;
using NationalInstruments.ExecutionFramework;

namespace NationalInstruments.NativeTarget
{
  public abstract class NativeTargetDeployer : TargetDeployer
  {
    protected NativeTargetDeployer(GetBuiltPackage getBuildPackageDelegate, GetTargetDeployer getTargetDeployer)
      : base(getBuildPackageDelegate, getTargetDeployer)
    {
    }

    /// <summary>
    /// Returns exactly what the base computation gives for the package, so native targets keep the
    /// base deployment set.
    /// </summary>
    protected override ICollection<IBuiltPackage> ComputePackagesToDeploy(IBuiltPackage package, GetBuiltPackage getBuiltPackage)
    {
      return base.ComputePackagesToDeploy(package, getBuiltPackage);
    }
  }
}
