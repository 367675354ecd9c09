/*
 * Compiles type-definition roots, either typedefs or user-defined classes, for the native target,
 * and returns a compile cache entry paired with a compile signature. A typedef gets an empty built
 * package and a standard cache entry. A class has its private data serialized and then compiled by
 * the native compiler library. That compile runs under one critical section shared by every
 * handler in the process. The result is serialized together with the member methods into a
 * package. Signatures combine the type, its name, dynamic-dispatch API information and a class
 * runtime name mapping, taken from a previous signature when predicting or computed from
 * dependencies after a real compile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Linking;
using NationalInstruments.LinkOrders;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Handles class dfirs and typedef dfirs.
    /// </summary>
    public sealed class NativeTypeCompileHandler : NativeTargetCompileHandler
    {
        NationalInstruments.NativeTarget.Runtime.Marshaling.NativeMarshal _dataMarshaller;

        /// <summary>
        /// Static, so every handler instance in the process waits on the same section and only one
        /// class compile reaches the native library at a time.
        /// </summary>
        private static readonly PriorityCriticalSection _nativeThreadCriticalSection = new PriorityCriticalSection();

        public NativeTypeCompileHandler(NativeTargetCompiler parent, IScheduledActivityManager scheduledActivityManager, IJsonTypeSerialization typeSerializer)
            : base(parent, scheduledActivityManager)
        {
            NITypeSerializer = typeSerializer;
        }

        public IJsonTypeSerialization NITypeSerializer { get; set; }

        /// <summary>
        /// Built on first access with whatever NITypeSerializer holds at that moment; later changes
        /// to the property do not reach the cached marshaller.
        /// </summary>
        NationalInstruments.NativeTarget.Runtime.Marshaling.NativeMarshal DataMarshaller
        {
            get
            {
                if (_dataMarshaller == null)
                {
                    _dataMarshaller = new NationalInstruments.NativeTarget.Runtime.Marshaling.NativeMarshal(NativeCompilerLibrary.Instance, NITypeSerializer, NativeCompilerLibrary.Instance.CompileLVContext);
                }
                return _dataMarshaller;
            }
        }

        public override PropertyNodeInstanceTypeChecker PropertyNodeChecker
        {
            // The predicate returns false for every node, and each access builds a new checker.
            get { return new PropertyNodeInstanceTypeChecker(node => false); }
        }

        #region TargetCompileHandler

        /// <summary>
        /// Determines if this handler should be used to compile a Dfir of the given runtime type.
        /// </summary>
        public override bool CanHandleThis(NationalInstruments.Dfir.DfirRootRuntimeType runtimeType)
        {
            // Only type-type roots are accepted, and both typedefs and classes arrive under this
            // one runtime type.
            return runtimeType == DfirRootRuntimeType.TypeType;
        }

        public override bool IsDefaultBuildSpecEager()
        {
            return true;
        }

        public override CompileSignature PredictCompileSignatureCore(DfirRoot targetDfir, CompileSignature previousSignature)
        {
            var classSignature = previousSignature as ISignatureWithClassRuntimeNameMapping;
            // The previous mappings are copied into a fresh object rather than passing the
            // previous signature's own mapping on; with no usable previous signature the mapping
            // starts empty.
            var previousMapping = new ClassRuntimeNameMapping();
            if (classSignature != null)
            {
                previousMapping.CopyMappingsFrom(classSignature.SignatureClassRuntimeNameMapping);
            }

            return GenerateCompileSignature(targetDfir, previousMapping);
        }

        public override async Task<Tuple<CompileCacheEntry, CompileSignature>> BackEndCompileAsyncCore(SpecAndQName specAndQName, DfirRoot targetDfir, CompileCancellationToken cancellationToken, ProgressToken progressToken, CompileThreadState compileThreadState)
        {
            Log.Assert(3980935702, CanHandleThis(targetDfir.RuntimeType), "Should not have been called for this build spec");
            // this must be done first, or else the dependency on the nitype signature creates an infinite loop
            foreach (var typeSignatureDependency in targetDfir.SignatureDependencies.Where(dep => dep.Signature.IsTypedef()))
            {
                // The returned signatures are discarded; the await exists only so typedef
                // signatures are computed before anything below asks for them.
                await Compiler.GetCompileSignatureAsync(typeSignatureDependency.SpecAndQName, cancellationToken, progressToken, compileThreadState);
            }

            var typeDefinition = TypeDefinitionHelper.GetTypeDefinitionDfirRootType(targetDfir);
            CompileCacheEntry entry = null;
            // Computed before the branch but used only for the signature returned at the end.
            var mapping = await CreateClassRuntimeNameMappingFromDependenciesAsync(targetDfir, cancellationToken, progressToken, compileThreadState);
            if (typeDefinition.IsTypedef())
            {
                // Runtime dependencies are the signature dependencies followed by the runnable
                // existence dependencies.
                var builtPackage = new EmptyBuiltPackage(specAndQName, Compiler.TargetName.ToString(), GetRuntimeDependencies(targetDfir));
                Compiler.AddToBuiltPackagesCache(builtPackage);
                entry = await Compiler.CreateStandardCompileCacheEntryFromDfirRootAsync(CompileState.BuiltPackageReady, targetDfir, new Dictionary<ExtendedQualifiedName, CompileSignature>(), builtPackage.Token, cancellationToken, progressToken, compileThreadState);
            }
            else if (typeDefinition.IsUserDefinedClass())
            {
                // Read before compiling and passed to SerializeClass after the native compile
                // finishes.
                UInt32 version = NativeCompilerLibrary.Instance.CompilerApiVersion;
                var typeInfo = new NativeSourceBasedTypeInfo(targetDfir.SignatureDependencies, Compiler.Cache);
                var privateDataBuilder = ClassSerializationHelper.SerializeClassPrivateData(typeDefinition, NITypeSerializer, typeInfo);
                ManagedFlattenedObjectBuffer flattenedClassDataType = null;
                Exception compileException = null;

                MarshalValueCallback defaultValueMarshaller = null;
                var defaultValue = TypeDefinitionHelper.GetTypeDefinitionDefaultValue(targetDfir);
                // With no default value the marshaller stays null and CompileClass receives null;
                // the lambda reaches DataMarshaller only when the native side invokes it.
                if (defaultValue != null)
                {
                    defaultValueMarshaller = (id, buffer, tdr) => DataMarshaller.Write(buffer, tdr, defaultValue);
                }

                // Runs on the native library's side through InvokeAsync, so failures are stored in
                // compileException instead of thrown. A cancelled token makes it return before
                // compiling, leaving flattenedClassDataType null; the cancellation check after the
                // critical section then throws before that null is used.
                Action compileProc = () =>
                {
                    try
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        var className = specAndQName.RuntimeName;
                        NativeCompilerLibrary.Instance.CompileClass(className, privateDataBuilder, defaultValueMarshaller, Compiler.TargetCodeId, out flattenedClassDataType);
                    }
                    catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
                    {
                        compileException = ex;
                    }
                };

                using (await _nativeThreadCriticalSection.WaitForTurnAsync())
                {
                    try
                    {
                        // The start and stop events are paired through the finally block, so a
                        // stop is logged even when the native invoke fails.
                        CompilerEventSource.Log.CriticalSectionStart(_nativeThreadCriticalSection.UniqueIdentifier, specAndQName, nameof(BackEndCompileAsyncCore));
                        await NativeCompilerLibrary.Instance.InvokeAsync(compileProc);
                    }
                    finally
                    {
                        CompilerEventSource.Log.CriticalSectionStop(_nativeThreadCriticalSection.UniqueIdentifier, specAndQName);
                    }
                }
                // Cancellation is checked before the stored exception, so a cancelled compile
                // reports cancellation even if the native call also failed.
                cancellationToken.ThrowIfCanceled();
                if (compileException != null)
                {
                    throw new CompileException("Compiler returned an error.", compileException);
                }

                var member_methods = TypeDefinitionHelper.GetTypeDefinitionFunctions(targetDfir);
                // The final class buffer combines the type definition, its member functions, the
                // natively compiled data type and the compiler API version read earlier.
                var flattenedTypeBuffer = new ManagedFlattenedObjectBuffer(ClassSerializationHelper.SerializeClass(typeDefinition, member_methods, flattenedClassDataType, typeInfo, version));
                var builtPackage = new NativeTypeBuiltPackage(specAndQName, Compiler.TargetName.ToString(), flattenedTypeBuffer, Compiler.GetVersion(), GetRuntimeDependencies(targetDfir));
                Compiler.AddToBuiltPackagesCache(builtPackage);

                List<SignatureDependencyEntry> signatureDependencies = new List<SignatureDependencyEntry>();
                foreach (SignatureDependency dependency in targetDfir.SignatureDependencies)
                {
                    var cs = await Compiler.GetCompileSignatureAsync(dependency.SpecAndQName, cancellationToken, progressToken, compileThreadState);
                    // Dependencies that require a runnable target are recorded as UpToDate; all
                    // others are NotSignificant.
                    signatureDependencies.Add(new SignatureDependencyEntry(dependency.SpecAndQName, cs, dependency.RequireRunnable ? DependencyStatus.UpToDate : DependencyStatus.NotSignificant));
                }

                IEnumerable<RunnableExistenceDependencyEntry> runnableDependencies = targetDfir.RunnableExistenceDependencies.Select(dependency => new RunnableExistenceDependencyEntry(dependency, DependencyStatus.UpToDate));

                entry = new CompileCacheEntry(CompileState.BuiltPackageReady, targetDfir.CodeDependencies, signatureDependencies, runnableDependencies, targetDfir.ExistenceDependencies, builtPackage.Token, SemanticRevisionIdHelper.GetSemanticRevisionId(targetDfir));
            }
            else
            {
                ExceptionGenerator.InvalidState("The NIType must either be a typedef or gclass!".NotLocalized());
            }
            // Unlike PredictCompileSignatureCore, this uses the mapping built from dependencies
            // rather than one copied from a previous signature.
            return new Tuple<CompileCacheEntry, CompileSignature>(entry, GenerateCompileSignature(targetDfir, mapping));
        }

        /// <summary>
        /// Shared by prediction and the back-end compile; the two differ only in the mapping they
        /// pass in.
        /// </summary>
        private NativeTypeCompileSignature GenerateCompileSignature(DfirRoot targetDfir, ClassRuntimeNameMapping precomputedMapping)
        {
            var type = TypeDefinitionHelper.GetTypeDefinitionDfirRootType(targetDfir);
            var signatureMapping = NativeTypeCompileSignature.FillClassRuntimeNameMapping(targetDfir, precomputedMapping, Compiler.Cache);
            return new NativeTypeCompileSignature(type, targetDfir.Name, GetDynamicApiInformation(targetDfir), signatureMapping);
        }

        private static DynamicApiInformation GetDynamicApiInformation(DfirRoot targetDfir)
        {
            // For classes, each dynamic-dispatch member becomes a child build spec; the Select is
            // deferred, so those specs are created when DynamicApiInformation enumerates them.
            if (TypeDefinitionHelper.GetTypeDefinitionDfirRootType(targetDfir).IsUserDefinedClass())
            {
                var dynamicApiSpecs = TypeDefinitionHelper.GetTypeDefinitionFunctions(targetDfir).Values
                    .Where(member => member.IsDynamicDispatchMethod())
                    .Select(member => CreateClassMemberDynamicApiSpecAndQName(targetDfir, member));

                var parentClassSpecAndQName = TypeDefinitionHelper.GetParentClassSpecAndQName(targetDfir);
                return new DynamicApiInformation(parentClassSpecAndQName, dynamicApiSpecs);
            }
            else
            {
                return DynamicApiInformation.None;
            }
        }
        /// <summary>
        /// The child spec is made by the class's own target compiler under the class build spec,
        /// and the same dynamic API name serves as both the child spec name and the qualified name.
        /// </summary>
        private static SpecAndQName CreateClassMemberDynamicApiSpecAndQName(DfirRoot classDfir, NIType member)
        {
            var classBuildSpec = classDfir.SpecAndQName.BuildSpec;
            var dynamicApiName = DynamicApiHelper.CreateDynamicApiNameFromMethodName(CreateClassMemberName(classDfir, member));

            return new SpecAndQName(classBuildSpec.TargetCompiler.CreateChildBuildSpec(classBuildSpec, dynamicApiName), dynamicApiName);
        }

        private static ExtendedQualifiedName CreateClassMemberName(DfirRoot classDfir, NIType member)
        {
            // The class's qualified name is joined with the member's qualified name, while the
            // class's component name is kept.
            return ExtendedQualifiedName.CreateDefinitionName(QualifiedName.Join(
                classDfir.Name.Name,
                member.GetTypeDefinitionQualifiedName())
                , classDfir.Name.ComponentName);
        }

        private IEnumerable<SpecAndQName> GetRuntimeDependencies(DfirRoot targetDfir)
        {
            // The two sequences are concatenated without removing duplicates, so a dependency
            // listed in both appears twice.
            return targetDfir.SignatureDependencies.Select(d => d.SpecAndQName).Concat(targetDfir.RunnableExistenceDependencies.Select(d => d.SpecAndQName));
        }
        #endregion
    }
}
