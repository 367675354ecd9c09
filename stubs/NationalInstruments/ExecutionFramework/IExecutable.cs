// Stand-in for the host framework's execution framework: something deployed that can run.
namespace NationalInstruments.ExecutionFramework
{
    /// <summary>Something deployed to a target that can run.</summary>
    public interface IExecutable
    {
        /// <summary>The name it was compiled under.</summary>
        string CompiledName { get; }

        /// <summary>The name of the component it was compiled in.</summary>
        string CompiledComponentName { get; }

        /// <summary>The target it is deployed to.</summary>
        IExecutionTarget ExecutionTarget { get; }
    }
}
