using System.ComponentModel.Composition;
using System.Resources;
using NationalInstruments.Compiler;
using NationalInstruments.NativeTarget.Compiler.Resources;

namespace NationalInstruments.NativeTarget.Compiler
{
	/// <summary>
	/// Provides user messages for the native target.
	/// </summary>
	[Export(typeof(IProvideCompilerErrorText))]
	[ExportMetadata("ResourceDictionary", NativeTargetCompiler.NativeTargetErrorCategory)]
    public sealed class NativeTargetUserMessageProvider : IProvideCompilerErrorText
    {
        public ResourceManager Descriptions
        {
            // Messages for the NativeTargetErrors category, matched through the ResourceDictionary
            // metadata, come from these resources.
            get { return NativeTargetCategoryDescriptions.ResourceManager; }
        }

        public ResourceManager AttributeTitles
        {
            get { return NativeTargetCategoryAttributeTitles.ResourceManager; }
        }

		/// <summary>
		/// Translates the attribute value to a string representation.
		/// </summary>
		public System.Func<string, object, string> AttributeValuesTranslator
		{
			// Null means no translation is supplied for attribute values.
			get { return null; }
		}
    }
}
