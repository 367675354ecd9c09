using NationalInstruments.Composition;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using System.ComponentModel.Composition;
using System.Xml.Linq;

namespace NationalInstruments.NativeTarget
{
  /// <summary>
  /// Definition for Native target.
  /// </summary>
  public class NativeTargetDefinition : Definition
  {
    /// <summary>
    /// XmlElementName and the factory attributes all share this name. Changing it changes which XML
    /// elements create this definition.
    /// </summary>
    private const string ElementName = "InProcessNativeDesktopTarget";

    /// <summary>
    /// XML element name for the Native target
    /// </summary>
    public override XName XmlElementName => XName.Get(ElementName, NativeTargetDefinitionNamespaceSchema.ParsableNamespaceName);

    /// <summary>
    /// Composition host
    /// </summary>
    [Import]
    public override ICompositionHost Host { get; set; }

    /// <summary>
    /// Method to create a <see cref="NativeTargetDefinition"/> from XML.
    /// </summary>
    /// <param name="elementCreateInfo">Information about the insert element that needs to be created.</param>
    /// <returns>A newly constructed Native target definition.</returns>
    [ExportDefinitionFactory(ElementName)]
    [StaticBindingKeywords("Native")]
    [XmlParserFactoryMethod(ElementName, NativeTargetDefinitionNamespaceSchema.ParsableNamespaceName)]
    public static Element CreateNativeTargetDefinition(IElementCreateInfo elementCreateInfo)
    {
      var element = new NativeTargetDefinition();

      // Init applies the create info before the element is returned to the parser.
      element.Init(elementCreateInfo);

      return element;
    }
  }
}
