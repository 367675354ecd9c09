// Stand-in for the host framework's ISupportDynamicApis: a signature that lists dynamic APIs.
namespace NationalInstruments.Compiler
{
    public interface ISupportDynamicApis
    {
        DynamicApiInformation DynamicApiInformation { get; }
    }
}
