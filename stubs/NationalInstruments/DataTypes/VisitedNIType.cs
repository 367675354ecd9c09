// Stand-in for the host framework's VisitedNIType: a type as a type walker visits it.
namespace NationalInstruments.DataTypes
{
    public struct VisitedNIType
    {
        public VisitedNIType(NIType visitedType)
        {
            VisitedType = visitedType;
        }

        public NIType VisitedType { get; }

        /// <summary>The visited type with its attributes (the stand-in's types carry them on themselves).</summary>
        public NIType TypeWithAttributes => VisitedType;
    }
}
