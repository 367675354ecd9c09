// Stand-in for the host framework's ITargetCompilerServices: the compile services a target envoy offers.
namespace NationalInstruments.Compiler
{
    public interface ITargetCompilerServices
    {
        /// <summary>The target's compiler.</summary>
        TargetCompiler Compiler { get; }

        /// <summary>Where the target runs what is deployed to it.</summary>
        ExecutionFramework.IExecutionTarget ExecutionTarget { get; }
    }
}
