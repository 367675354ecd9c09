// Stand-in for the host framework's Content: a model element with an identifier inside its definition
// (a node, a diagram, a structure, ...).
using System;
using NationalInstruments.Linking;

namespace NationalInstruments.SourceModel
{
    /// <summary>
    /// A model element inside a definition, found by its <see cref="Identifier"/> in the definition's
    /// identifier dictionary once it is attached (through its owner) to the definition.
    /// </summary>
    public abstract class Content : Element
    {
        public ContentId Identifier { get; }

        /// <summary>The element that holds this one (a diagram, a structure, or the definition for a root diagram).</summary>
        public Element Owner { get; private set; }

        /// <summary>The definition this element belongs to, or null while it is not attached.</summary>
        public Definition Definition => Owner as Definition ?? (Owner as Content)?.Definition;

        /// <summary>The services of the element: those of its definition.</summary>
        public ElementServices ElementServices => Definition?.ElementServices;

        /// <summary>The element's name as the runtime identifies it: its definition's envoy and its identifier.</summary>
        public ExtendedQualifiedName CreateExtendedQualifiedName() => ElementServices.ReferencingEnvoy.CreateContentExtendedQualifiedName(Identifier);

        public IDisposable AcquireModelReadLock() => Definition.AcquireModelReadLock();
    }
}
