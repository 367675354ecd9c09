/*
 * Turns a component build result into a LEIF byte array. Build serializes the build spec and sorts
 * the member built packages into parallel VI and type name/object lists. It encodes top-level and
 * exported member names as runtime strings and hands everything to the native compiler library,
 * which returns an unmanaged buffer that is copied into managed memory. One shared MEF instance
 * serves all callers, and it keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.InteropServices;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Linking;
using NationalInstruments.MocCommon.Components.Compiler;
using NationalInstruments.NativeTarget;
using NationalInstruments.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Builds LEIFs.
    /// </summary>
    [Export(typeof(IExecutableDataBuilder))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class LeifBuilder : IExecutableDataBuilder
    {
        /// <summary>
        /// Private constructor, use MEF to get an instance.
        /// </summary>
        private LeifBuilder()
        {
        }

        /// <inheritdoc/>
        public byte[] Build(BuildSpec buildSpec, ComponentBuildResult componentBuildResult, QualifiedName targetName, IEnumerable<string> sharedLibraryDependencyRelativePaths, CompileCancellationToken cancellationToken)
        {
            // Cancellation is checked only here, before any work; once the native build starts it
            // is not interrupted from this method.
            cancellationToken.ThrowIfCanceled();
            int size;
            var buildSpecAsString = new BuildSpecSerializer().Serialize(buildSpec);
            IEnumerable<string> viNames, typeNames;
            IEnumerable<ManagedFlattenedObjectBuffer> viObjects, typeObjects;
            // Each name list is filled in step with its object list, so index i of viNames
            // describes index i of viObjects, and likewise for types.
            LeifBuilder.ExtractRuntimeNamesAndObjectsFromComponentBuildResults(componentBuildResult, out viNames, out viObjects, out typeNames, out typeObjects);
            // Select is lazy, so each editor name is converted only when the native call
            // enumerates the sequence.
            var topLevelVINames = componentBuildResult.TopLevelMemberNames.Select(editorName => LeifBuilder.ConvertToEncodedRuntimeName(editorName, targetName));
            var exportedVINames = componentBuildResult.ExportedMemberNames.Select(editorName => LeifBuilder.ConvertToEncodedRuntimeName(editorName, targetName));
            // Only the last segment of each dependency's qualified name is passed, e.g. a name
            // ending in "lib.dll" contributes just "lib.dll".
            var binaryDependencyFileNames = componentBuildResult.BinaryDependencies.Select(dependency => dependency.QualifiedName.Name.Last).ToArray();

            // The native call returns a handle to an unmanaged buffer and reports its length in
            // bytes through size.
            var dataPointer = NativeCompilerLibrary.Instance.BuildLeif(
                topLevelVINames,
                exportedVINames,
                viNames,
                viObjects.ToArray(),
                typeNames,
                typeObjects.ToArray(),
                buildSpecAsString,
                binaryDependencyFileNames,
                sharedLibraryDependencyRelativePaths,
                out size);

            var leif = new byte[size];
            // The bytes must be copied before the handle is disposed, because disposing releases
            // the unmanaged memory being read.
            Marshal.Copy(dataPointer.DataPointer, leif, 0, size);
            dataPointer.Dispose();
            return leif;
        }

        private static void ExtractRuntimeNamesAndObjectsFromComponentBuildResults(
            ComponentBuildResult componentBuildResult,
            out IEnumerable<string> viNames,
            out IEnumerable<ManagedFlattenedObjectBuffer> viObjects,
            out IEnumerable<string> typeNames,
            out IEnumerable<ManagedFlattenedObjectBuffer> typeObjects)
        {
            var viNamesList = new List<string>();
            var viObjectsList = new List<ManagedFlattenedObjectBuffer>();
            var typeNamesList = new List<string>();
            var typeObjectsList = new List<ManagedFlattenedObjectBuffer>();

            // Packages are visited bottom-up and appended in that order, so the lists passed to
            // the native builder keep that order.
            foreach (var builtPackage in componentBuildResult.GetComponentMemberBuiltPackagesBottomUp())
            {
                if (builtPackage is NativeVIBuiltPackage)
                {
                    var viBuiltPackage = (NativeVIBuiltPackage)builtPackage;
                    viObjectsList.Add(viBuiltPackage.BuiltVI);
                    viNamesList.Add(builtPackage.RuntimeEntityIdentity.RuntimeName);
                }
                else if (builtPackage is NativeTypeBuiltPackage)
                {
                    var nativeTypeBuiltPackage = (NativeTypeBuiltPackage)builtPackage;
                    typeObjectsList.Add(nativeTypeBuiltPackage.BuiltType);
                    typeNamesList.Add(builtPackage.RuntimeEntityIdentity.RuntimeName);
                }
                else if (!ShouldBuiltPackageBeIgnored(builtPackage))
                {
                    throw new ArgumentException(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                                              "Member compile results contains an unsupported built package: Type = {0} Identity = {1}",
                                                              builtPackage.GetType().ToString(),
                                                              builtPackage.TargetIdentity));
                }
            }
            viNames = viNamesList;
            viObjects = viObjectsList;
            typeNames = typeNamesList;
            typeObjects = typeObjectsList;
        }

        private static bool ShouldBuiltPackageBeIgnored(IBuiltPackage builtPackage)
        {
            // LicenseBuiltPackage derives from EmptyBuiltPackage, so license packages in a
            // component are skipped here rather than rejected.
            return builtPackage is EmptyBuiltPackage || builtPackage is IDependsOnExternalFiles || builtPackage is SelfDeployingBuiltPackage;
        }

        private static string ConvertToEncodedRuntimeName(ExtendedQualifiedName editorName, QualifiedName targetName)
        {
            // The editor name is first mapped to its runtime name for this target, then flattened
            // to the string form the native builder expects.
            return editorName.EditorNameToRuntimeName(targetName).DfirRootNameToRuntimeString();
        }
    }
}
