// Stand-in for the host framework's ComponentBuildResult: what compiling the members of a component gave
// (each member's compile information, the built packages from the bottom of the call tree up, the top-level
// and exported members, the binary dependencies).
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Linking;

namespace NationalInstruments.MocCommon.Components.Compiler
{
    public class ComponentBuildResult
    {
        private readonly List<IBuiltPackage> _builtPackagesBottomUp;

        public ComponentBuildResult(IDictionary<ExtendedQualifiedName, CompileInformation> compileInformation, IEnumerable<IBuiltPackage> builtPackagesBottomUp,
            IEnumerable<ExtendedQualifiedName> topLevelMemberNames, IEnumerable<ExtendedQualifiedName> exportedMemberNames, IEnumerable<SpecAndQName> binaryDependencies)
        {
            CompileInformation = new Dictionary<ExtendedQualifiedName, CompileInformation>(compileInformation);
            _builtPackagesBottomUp = builtPackagesBottomUp.ToList();
            TopLevelMemberNames = topLevelMemberNames.ToList();
            ExportedMemberNames = exportedMemberNames.ToList();
            BinaryDependencies = binaryDependencies.ToList();
        }

        /// <summary>Each compiled member's cache entry and signature, by member name.</summary>
        public IReadOnlyDictionary<ExtendedQualifiedName, CompileInformation> CompileInformation { get; }

        public IEnumerable<ExtendedQualifiedName> TopLevelMemberNames { get; }

        public IEnumerable<ExtendedQualifiedName> ExportedMemberNames { get; }

        /// <summary>The binary (shared library) items the component depends on.</summary>
        public IEnumerable<SpecAndQName> BinaryDependencies { get; }

        /// <summary>The members' built packages, callees before their callers.</summary>
        public IEnumerable<IBuiltPackage> GetComponentMemberBuiltPackagesBottomUp() => _builtPackagesBottomUp;
    }
}
