// Stand-in for the host framework's type walker: replaces types found anywhere inside a type.
using System;

namespace NationalInstruments.DataTypes
{
    public static class ReplaceTypeWithTypeWalkerExtensions
    {
        /// <summary>
        /// Applies <paramref name="replace"/> to <paramref name="type"/>; when that leaves it unchanged, to
        /// every type inside it (fields, elements, parameters, the insides of typedefs), rebuilding the type
        /// around what changed.
        /// </summary>
        public static NIType ReplaceTypeWithTypeIncludingInternalsOfNamedTypes(NIType type, Func<NIType, NIType> replace) =>
            NITypeExtensions.ReplaceInside(type, replace);
    }
}
