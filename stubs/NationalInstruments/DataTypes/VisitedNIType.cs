// Stand-in for the host framework's VisitedNIType: a type reached by a type walker, with and without the
// attributes that were on it.
namespace NationalInstruments.DataTypes
{
    public struct VisitedNIType
    {
        public VisitedNIType(NIType type)
            : this(type, type)
        {
        }

        public VisitedNIType(NIType visitedType, NIType typeWithAttributes)
        {
            VisitedType = visitedType;
            TypeWithAttributes = typeWithAttributes;
        }

        /// <summary>The type being visited (attributes already walked through).</summary>
        public NIType VisitedType { get; }

        /// <summary>The type as it was reached, attributes included.</summary>
        public NIType TypeWithAttributes { get; }
    }
}
