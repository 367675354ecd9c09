using System.Collections.Generic;
using NationalInstruments.Composition;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.MocCommon.Components.Compiler;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Native target application compile handler that builds the application without the runtime engine
    /// </summary>
    internal sealed class LocalNativeApplicationCompileHandler : NativeApplicationCompileHandler
    {
        /// <summary>
        /// The constructor for the CompileHandler
        /// </summary>
        /// <param name="parentCompiler">The parent compiler</param>
        /// <param name="scheduledActivityManager">scheduledActivityManager of the compiler</param>
        /// <param name="host">The composition Host</param>
        /// <param name="owningComponentInformationRetriever">object needed by the DfirRootCompileCoordinator to retrieve the top-level component given a member of the component</param>
        public LocalNativeApplicationCompileHandler(NativeTargetCompiler parentCompiler, IScheduledActivityManager scheduledActivityManager,
            ICompositionHost host, OwningComponentInformationRetriever owningComponentInformationRetriever)
            : base(parentCompiler, scheduledActivityManager, host, owningComponentInformationRetriever)
        {
        }

        /// <summary>
        /// <para>Creates a set of file builders that build the application without the runtime engine</para>
        /// </summary>
        /// <param name="targetDfir">The target Dfir</param>
        /// <param name="componentBuildResult">The componentBuildResult</param>
        /// <returns>An enumerable of file builders</returns>
        protected override IEnumerable<IFileBuilder> CreateFileBuilders(
            DfirRoot targetDfir,
            ComponentBuildResult componentBuildResult)
        {
            // A single PE builder is used; no runtime engine files are added.
            return new PEApplicationFileBuilder(targetDfir, componentBuildResult, Host).ToEnumerable();
        }
    }
}
