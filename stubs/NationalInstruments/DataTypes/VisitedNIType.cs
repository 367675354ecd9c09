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
    }
}
