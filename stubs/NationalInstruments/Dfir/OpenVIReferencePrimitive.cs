// Stand-in for the host framework's OpenVIReferencePrimitive: Open VI Reference by name (in:vi name, out:vi reference).
namespace NationalInstruments.Dfir
{
    public class OpenVIReferencePrimitive : Primitive
    {
        /// <summary>The primitive's resource id, as the serializer writes it ("p").</summary>
        public const int OpenVIReferenceId = 1706;

        private OpenVIReferencePrimitive(Diagram parentDiagram)
            : base(parentDiagram, OpenVIReferenceId, "OpenVIReference", "in:vi name", "out:vi reference")
        {
        }

        private OpenVIReferencePrimitive(Diagram newParentDiagram, OpenVIReferencePrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static OpenVIReferencePrimitive Create(Diagram parentDiagram) => new OpenVIReferencePrimitive(parentDiagram);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new OpenVIReferencePrimitive((Diagram)newParentNode, this, copyInfo);
    }
}
