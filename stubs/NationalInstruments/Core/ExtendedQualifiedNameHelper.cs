// Stand-in for the host framework's conversions between editor names and runtime names.
using System.Linq;

namespace NationalInstruments.Core
{
    /// <summary>
    /// Converts names between the editor and the runtime engine. A runtime name is written
    /// "component::name" ("name" alone outside a component), its name relative to the target;
    /// the editor name puts the target's qualified name in front of it.
    /// </summary>
    public static class ExtendedQualifiedNameHelper
    {
        /// <summary>The name relative to the target <paramref name="targetName"/> (the target's qualified name taken off the front).</summary>
        public static Linking.ExtendedQualifiedName EditorNameToRuntimeName(this Linking.ExtendedQualifiedName editorName, QualifiedName targetName)
        {
            var identifiers = editorName.Name.Identifiers;
            var target = targetName ?? QualifiedName.Empty;
            bool underTarget = !target.IsEmpty && identifiers.Count > target.Identifiers.Count && identifiers.Take(target.Identifiers.Count).SequenceEqual(target.Identifiers);
            var name = underTarget ? new QualifiedName(identifiers.Skip(target.Identifiers.Count)) : editorName.Name;
            return Linking.ExtendedQualifiedName.CreateDefinitionName(name, editorName.ComponentName);
        }

        /// <summary>The runtime name as the engine reads it: "component::name", or "name" outside a component.</summary>
        public static string DfirRootNameToRuntimeString(this Linking.ExtendedQualifiedName runtimeName) =>
            string.IsNullOrEmpty(runtimeName.ComponentName) ? runtimeName.Name.ToString() : runtimeName.ComponentName + ComponentSeparator + runtimeName.Name;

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
    }
}
