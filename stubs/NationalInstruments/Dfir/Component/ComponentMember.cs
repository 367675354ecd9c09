// Stand-in for the host framework's ComponentMember: an item of a component (VI, class, ...), as the component's root lists it.
using NationalInstruments.Linking;

namespace NationalInstruments.Dfir.Component
{
    public class ComponentMember
    {
        public ComponentMember(ExtendedQualifiedName extendedQualifiedName, bool isTopLevel, bool isExported)
        {
            ExtendedQualifiedName = extendedQualifiedName;
            IsTopLevel = isTopLevel;
            IsExported = isExported;
        }

        public ExtendedQualifiedName ExtendedQualifiedName { get; }

        /// <summary>Whether the member runs at the top level of the built component (a startup VI).</summary>
        public bool IsTopLevel { get; }

        /// <summary>Whether the built component exports the member.</summary>
        public bool IsExported { get; }
    }
}
