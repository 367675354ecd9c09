using System;
using NationalInstruments.DataTypes;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Thrown when a class or typedef used by a compiled item has no runtime name: no signature
    /// dependency of the item defines it.
    /// </summary>
    [Serializable]
    public sealed class FailedToGetRuntimeNameException : Exception
    {
        /// <summary>
        /// Creates the exception for the type whose runtime name was asked for.
        /// </summary>
        /// <param name="missingType">The type that has no runtime name.</param>
        public FailedToGetRuntimeNameException(NIType missingType)
            : base("No runtime name is known for the type " + missingType.GetTypeDefinitionQualifiedName() + ".")
        {
            MissingTypeName = missingType.GetTypeDefinitionQualifiedName().ToString();
        }

        /// <summary>
        /// The qualified name of the type that has no runtime name.
        /// </summary>
        public string MissingTypeName { get; }
    }
}
