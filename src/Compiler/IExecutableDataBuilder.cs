using System.Collections.Generic;
using NationalInstruments.Dfir;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.MocCommon.Components.Compiler;   //used for ComponentBuildResult
using NationalInstruments.Compiler;
using NationalInstruments.Core;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// implemented by a plugin that serializes compilation data
    /// </summary>
    public interface IExecutableDataBuilder
    {
        /// <summary>
        /// Serializes the host resources, data values and compiled object into their
        /// on-disk format and returns a byte array of the serialized data
        /// </summary>
        /// <param name="buildSpec"></param>
        /// <param name="componentBuildResult">The compiled data</param>
        /// <param name="targetName">The QualifiedName of the target device</param>
        /// <param name="sharedLibraryDependencyRelativePaths">A list of paths to additional shared libraries that are required by the component.</param>
        /// <param name="cancellationToken"></param>
        /// <returns>a byte array of the serialized content of the compilation</returns>
        byte[] Build(BuildSpec buildSpec, ComponentBuildResult componentBuildResult, QualifiedName targetName, IEnumerable<string> sharedLibraryDependencyRelativePaths, CompileCancellationToken cancellationToken);
    }
}
