// Stand-in for the host framework's conversions between editor names and runtime names.
using System.Linq;
using NationalInstruments.Linking;

namespace NationalInstruments.Core
{
    /// <summary>
    /// Converts names between the editor and the runtime engine. A runtime name is written
    /// "component::name" ("name" alone outside a component), its name relative to the target;
    /// the editor name puts the target's qualified name in front of it.
    /// </summary>
    public static class ExtendedQualifiedNameHelper
    {
        /// <summary>Separates the component name from the rest of a runtime name.</summary>
        public const string ComponentSeparator = "::";

        /// <summary>The editor name of the runtime name <paramref name="runtimeName"/> on the target <paramref name="targetName"/>.</summary>
        public static string RuntimeNameToEditorName(string runtimeName, QualifiedName targetName)
        {
            int separator = runtimeName.IndexOf(ComponentSeparator, System.StringComparison.Ordinal);
            string component = separator < 0 ? string.Empty : runtimeName.Substring(0, separator + ComponentSeparator.Length);
            string name = separator < 0 ? runtimeName : runtimeName.Substring(separator + ComponentSeparator.Length);
            var editorName = QualifiedName.Join(targetName ?? QualifiedName.Empty, QualifiedName.Parse(name));
            return component + editorName;
        }

        /// <summary>The runtime name of a root's name ("component::name").</summary>
        public static string DfirRootNameToRuntimeString(this ExtendedQualifiedName name) =>
            name == null ? string.Empty : string.IsNullOrEmpty(name.ComponentName) ? name.Name.ToString() : name.ComponentName + ComponentSeparator + name.Name;

        /// <summary>The runtime name of a target's name.</summary>
        public static string DfirRootNameToRuntimeString(QualifiedName name) => name?.ToString() ?? string.Empty;

        /// <summary>The name relative to the target <paramref name="targetName"/>: the target's identifiers in front are dropped.</summary>
        public static ExtendedQualifiedName EditorNameToRuntimeName(this ExtendedQualifiedName editorName, QualifiedName targetName)
        {
            var identifiers = editorName.Name.Identifiers;
            var target = targetName?.Identifiers ?? new string[0];
            bool underTarget = target.Count <= identifiers.Count && target.SequenceEqual(identifiers.Take(target.Count));
            var name = underTarget ? new QualifiedName(identifiers.Skip(target.Count)) : editorName.Name;
            return ExtendedQualifiedName.CreateDefinitionName(name, editorName.ComponentName);
        }

        /// <summary>Reads a runtime name ("component::name") back into a name.</summary>
        public static ExtendedQualifiedName ParseSimpleFullyQualifiedNameWithExtraNameInfo(string runtimeName)
        {
            int separator = runtimeName.IndexOf(ComponentSeparator, System.StringComparison.Ordinal);
            string component = separator < 0 ? ExtendedQualifiedName.NoComponent : runtimeName.Substring(0, separator);
            string name = separator < 0 ? runtimeName : runtimeName.Substring(separator + ComponentSeparator.Length);
            return ExtendedQualifiedName.CreateDefinitionName(QualifiedName.Parse(name), component);
        }

        /// <summary>Reads the runtime name of a root ("component::name") back into its name.</summary>
        public static ExtendedQualifiedName ParseDfirRootNameFromRuntimeString(string runtimeName) =>
            ParseSimpleFullyQualifiedNameWithExtraNameInfo(runtimeName);

        /// <summary>The name without the extra information (such as a source model id) after it.</summary>
        public static ExtendedQualifiedName StripExtraInfo(this ExtendedQualifiedName name) =>
            ExtendedQualifiedName.CreateDefinitionName(name.Name, name.ComponentName);

        /// <summary>The last identifier of the item's name.</summary>
        public static string GetUnqualifiedProjectItemName(ExtendedQualifiedName name) => name.Name.Last;
    }
}
