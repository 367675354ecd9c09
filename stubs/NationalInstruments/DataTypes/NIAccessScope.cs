// Stand-in for the host framework's NIAccessScope: who may use a member of a class.
namespace NationalInstruments.DataTypes
{
    public enum NIAccessScope
    {
        Public,
        Protected,
        Private,
    }
}
