using NationalInstruments.Core;
using NationalInstruments.DynamicProperties;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;
using System.Xml;
using System.Xml.Linq;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// The AutomaticErrorHandlingUserSetting is the class used to serialize the Automatic Error Handling
    /// boolean to the project file.  It holds that boolean and displays it in the advanced
    /// properties section of the projcet.
    /// </summary>
    public class AutomaticErrorHandlingUserSetting : UserSetting
    {
        /// <summary>
        /// The xml element name for AutomaticErrorHandling.
        /// </summary>
        public const string ElementName = "AutomaticErrorHandlingUserSetting";

        /// <summary>
        /// Parser constructor
        /// </summary>
        protected AutomaticErrorHandlingUserSetting()
            : base()
        {
        }

        /// <summary>
        /// Constructor that takes a project to which to add the setting.
        /// </summary>
        public AutomaticErrorHandlingUserSetting(Project project)
            : base(project)
        {
            // The initial value comes from the host default only. The stored preference that
            // GetAutomaticErrorHandlingIsEnabledByDefault consults is not read here.
            AutomaticErrorHandlingEnabled = project.Host.IsAutomaticErrorHandlingEnabledByDefault();
        }

        /// <summary>
        /// Used by the parser to create an instance of the element.
        /// </summary>
        [XmlParserFactoryMethod(ElementName, Namespaces.PlatformFramework)]
        public static AutomaticErrorHandlingUserSetting Create(IElementCreateInfo elementCreateInfo)
        {
            // The parser constructor does not consult the host. The flag stays false unless Init
            // sets it from the element data.
            var item = new AutomaticErrorHandlingUserSetting();
            item.Init(elementCreateInfo);
            return item;
        }

        /// <summary>
        /// Xml element name for this public property.
        /// </summary>
        public override XName XmlElementName
        {
            // The name and namespace must match the XmlParserFactoryMethod attribute on Create, or
            // the saved element is not parsed back into this type.
            get { return XName.Get(ElementName, Namespaces.PlatformFramework); }
        }

        /// <summary>
        /// Serialized property to indicate whether the system should be always error checking.
        /// </summary>
        internal bool AutomaticErrorHandlingEnabled { get; set; }

        /// <summary>
        /// Exposed property that represents AutomaticErrorHandlingEnabled in the Advanced Props section of the project.
        /// </summary>
        public static readonly PropertySymbol AutomaticErrorHandlingEnabledPropertySymbol =
            Element.ExposeStaticProperty<AutomaticErrorHandlingUserSetting>(
                "AutomaticErrorHandlingEnabled",
                obj => obj.AutomaticErrorHandlingEnabled,
                (obj, value) => obj.AutomaticErrorHandlingEnabled = (bool)value,
                PropertySerializers.BooleanSerializer, false);
    }
}
