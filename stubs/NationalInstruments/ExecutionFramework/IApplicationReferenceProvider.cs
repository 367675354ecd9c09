// Stand-in for the host framework's execution framework: gives the application reference of a target.
namespace NationalInstruments.ExecutionFramework
{
    public interface IApplicationReferenceProvider
    {
        ApplicationReference ApplicationReference { get; }
    }
}
