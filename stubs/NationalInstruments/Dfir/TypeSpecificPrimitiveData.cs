// Stand-in for the host framework's TypeSpecificPrimitiveData: what a primitive is (resource name, flags, terminal count).
namespace NationalInstruments.Dfir
{
    public class TypeSpecificPrimitiveData
    {
        public TypeSpecificPrimitiveData(string resourceName, bool functional, bool async, int numTerminals)
        {
            ResourceName = resourceName;
            Functional = functional;
            Async = async;
            NumTerminals = numTerminals;
        }

        public string ResourceName { get; }

        public bool Functional { get; }

        public bool Async { get; }

        public int NumTerminals { get; }
    }
}
