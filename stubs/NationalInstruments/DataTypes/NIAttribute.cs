// Stand-in for the host framework's NIAttribute: a named attribute value of a type.
namespace NationalInstruments.DataTypes
{
    public struct NIAttribute
    {
        public NIAttribute(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }
}
