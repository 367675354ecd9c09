// Stand-in for the host framework's NIFieldBuilder: a field of a cluster being built.
namespace NationalInstruments.DataTypes
{
    public class NIFieldBuilder
    {
        public NIFieldBuilder(NIType dataType, string name)
        {
            DataType = dataType;
            Name = name;
        }

        public NIType DataType { get; set; }

        public string Name { get; set; }
    }
}
