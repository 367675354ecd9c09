using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.NativeTarget.Compiler.Resources;
using System.ComponentModel.Composition;
using System.Reflection;
namespace NationalInstruments.NativeTarget
{
  /// <summary>
  /// Defines schema version for target definition
  /// </summary>
  [PartCreationPolicy(CreationPolicy.Shared)]
  [ParsableNamespaceSchema(ParsableNamespaceName, CurrentVersion)]
  sealed class NativeTargetDefinitionNamespaceSchema : NamespaceSchema
  {
    /// <summary>
    /// The name of the namespace this schema owns.
    /// </summary>
    public const string ParsableNamespaceName = "http://www.ni.com/LabVIEW.NativeBackEndCompiler";

    /// <summary>
    /// Version tag for current instance
    /// </summary>
    public const string CurrentVersion = "4.5.0f0";

    /// <summary>
    /// default constructor
    /// </summary>
    public NativeTargetDefinitionNamespaceSchema()
      : base(Assembly.GetExecutingAssembly())
    {
      // Version is set to the current tag, and OldestCompatibleVersion to the lower bound of
      // 4.5.0d0.
      this.Version = CurrentVersion.Parse();
      this.OldestCompatibleVersion = "4.5.0d0".Parse();
    }

    /// <inheritdoc/>
    public override string FeatureSetName
    {
      get { return LocalizedStrings.ParsableNamespaceFeatureName; }
    }

    /// <inheritdoc/>
    public override string NamespaceName
    {
      get { return ParsableNamespaceName; }
    }
  }
}
