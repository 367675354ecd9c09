/*
 * Decides which data types and native library calls the native target accepts during syntax
 * checking. IsValidType tests the top-level type with IsValidTypeCore, then runs a nested walker
 * that applies the same predicate to cluster and class fields, array element types and constraint
 * types, and stops descending once any check fails. CheckMethodCallLibraryLoadable takes the
 * call's resolved overload and accepts it early when its relative library file exists beside the
 * runtime library. Otherwise it asks the call to verify that the library loads, when either the
 * overload type is new to this instance or the call has not been checked yet. The set of
 * already-checked types is the only mutable state and is guarded by a lock.
 */
using System;
using System.Collections.Generic;
using NationalInstruments.DataTypes;
using NationalInstruments.Compiler;
using NationalInstruments.SourceModel;
using NationalInstruments.Dfir;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.Linking;


namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Defines the target specific rules (the "native" rules)
    /// </summary>
    public class NativeSyntaxCheckRules : ISyntaxCheckRules
    {
        /// <summary>
        /// Holds every native method type already passed through ShouldCheckIsLoadable; entries are
        /// added and never removed, so a type triggers the type-based check at most once per rules
        /// instance.
        /// </summary>
        private readonly HashSet<NIType> _checkedNativeMethodTypes = new HashSet<NIType>();

        /// <summary>
        /// Instantiate an instance of <see cref="NativeSyntaxCheckRules"/>
        /// </summary>
        /// <param name="targetName">Name for the target to be able to select the correct rules</param>
        public NativeSyntaxCheckRules(string targetName)
        {
            // The syntax node checker compares this value with the target info's kind and skips
            // native library checks when they differ.
            TargetKind = targetName;
        }

        /// <summary>
        /// Gets the target kind of the settings we were constructed with
        /// </summary>
        public string TargetKind { get; private set; }

        /// <summary>
        /// Checks if the type is supported by the native target
        /// It checks on the provided type and also for types of fields in clusters
        /// </summary>
        public bool IsValidType(NIType type)
        {
            // Rejecting the top-level type here avoids walking its structure at all; the walker
            // below never applies the predicate to the root itself.
            if (!IsValidTypeCore(type))
            {
                return false;
            }

            // Nested types are judged by the same, possibly overridden, IsValidTypeCore, so a
            // cluster passes the first test but still fails here if one of its fields has an
            // extended-precision numeric type.
            if (!ValidateFieldsAndConstraintsWalker.WalkIt(type, IsValidTypeCore))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns whether this data type is supported by this rules generator.
        /// </summary>
        protected virtual bool IsValidTypeCore(NIType type)
        {
            // Extended-precision numerics are the only numeric kind excluded, and even they pass
            // if a later clause matches; the last clause admits any type for which IsValueType is
            // false, whatever its kind.
            bool validType =
                type.IsNumeric() && !type.IsExtended() ||
                type.IsString() ||
                type.IsBoolean() ||
                type.IsAnalogWaveform() ||
                type.IsDigitalTable() ||
                type.IsDigitalWaveform() ||
                type.IsTimestamp() ||
                type.IsIntPtr() ||
                type.IsUIntPtr() ||
                type.IsError() ||
                type.IsPath() ||
                type.IsVariant() ||
                type.IsEvent() ||
                type.IsArray() ||
                type.IsUserDefinedClassOrGObject() ||
                type.IsCluster() ||
                IsGeneric(type) ||
                !type.IsValueType();

            return validType;
        }

        private bool IsGeneric(NIType type)
        {
            // A typedef counts as generic when the type it wraps is generic, even if the typedef
            // itself reports otherwise.
            return type.IsTypedef() ? type.GetUnderlyingType().IsGeneric() : type.IsGeneric();
        }

        /// <summary>
        /// Checks that the types in the resolved overload are supported
        /// </summary>
        public virtual void CheckMethodCallLibraryLoadable(MethodCall methodCall)
        {
            // ResolvedOverload is used directly as an index, so callers must only pass calls with
            // a resolved overload; the node checker calls this only when it is zero or more.
            NIType type = methodCall.Overloads[methodCall.ResolvedOverload];
            // A relative library path is first probed in the runtime library's directory, after
            // wildcard resolution; if that file exists the call is accepted with no loadability
            // check and no type recording.
            if (LongPath.IsPathRooted(NativeMethodType.GetLibraryPath(type)) == false)
            {
                var runtimeLibraryPath = NCGLibrary.GetRuntimeLibraryPath(NCGLibraryKind.NCGv20);
                // Without a runtime library path the probe is skipped and the regular check below
                // runs.
                if (!String.IsNullOrEmpty(runtimeLibraryPath))
                {
                    var wildcardResolvedPath = NativeMethodType.GetLibraryPathWithWildcardsResolved(type);
                    if (LongPathFile.Exists(LongPath.Combine(LongPath.GetDirectoryName(runtimeLibraryPath), wildcardResolvedPath)))
                    {
                        return;
                    }
                }
            }
            Verifier.VerifyTypeArgumentIsNotUnset(type, "type");

            // Both predicates are evaluated before the condition, so the type is recorded as
            // checked even when only the call-based predicate would have triggered the check.
            bool checkNativeMethodType = ShouldCheckIsLoadable(type);

            bool checkNativeMethod = ShouldCheckIsLoadable(methodCall);

            if (checkNativeMethodType || checkNativeMethod)
            {
                // The loadability check is given the runtime library's parent directory as its
                // search location.
                methodCall.LibraryIsLoadable(type, LongPathDirectory.GetParent(NCGLibrary.GetRuntimeLibraryPath(NCGLibraryKind.NCGv20)));
            }
        }

        private bool ShouldCheckIsLoadable(NIType nativeMethodType)
        {
            lock (_checkedNativeMethodTypes)
            {
                // Contains and Add share one lock, so when two callers race on the same type only
                // the first gets true.
                if (_checkedNativeMethodTypes.Contains(nativeMethodType))
                {
                    return false;
                }
                _checkedNativeMethodTypes.Add(nativeMethodType);
                return true;
            }
        }

        private bool ShouldCheckIsLoadable(MethodCall nativeMethod)
        {
            // A call that has not had its loadability checked forces a check even if its overload
            // type was already recorded.
            return !nativeMethod.IsLoadableChecked();
        }

        /// <summary>
        /// Additional checks for certain syntax nodes
        /// </summary>
        public virtual void AdditionalCheck(Node node)
        {
        }

        /// <summary>
        /// Walks a type's structure and ANDs the delegate's verdict for every field, element and
        /// constraint type into one flag, which WalkIt returns.
        /// </summary>
        private sealed class ValidateFieldsAndConstraintsWalker : RecursiveTypeSafeWalker
        {
            private readonly Func<NIType, bool> _isValidDelegate;
            /// <summary>
            /// Starts true and is only ever ANDed, so one failing type makes the whole walk fail.
            /// </summary>
            private bool _isValid = true;

            private ValidateFieldsAndConstraintsWalker(Func<NIType, bool> isValidDelegate)
            {
                _isValidDelegate = isValidDelegate;
            }

            /// <summary>
            /// Walks the specified type and reports on the validity according to the specified checker
            /// </summary>
            public static bool WalkIt(NIType type, Func<NIType, bool> isValidDelegate)
            {
                var walker = new ValidateFieldsAndConstraintsWalker(isValidDelegate);
                // The walk starts at the root, but only nested types reach the delegate; the root
                // is checked separately by IsValidType.
                walker.DispatchToType(new VisitedNIType(type));
                return walker._isValid;
            }

            /// <inheritdoc/>
            protected override void DispatchToType(VisitedNIType type)
            {
                // Once a failure is recorded, further descent is skipped, so the rest of a large
                // type is not walked.
                if (_isValid)
                {
                    base.DispatchToType(type);
                }
            }

            /// <inheritdoc/>
            public override void VisitComposite(VisitedNIType type)
            {
                var underlying = type.VisitedType;
                // Only user-defined classes and clusters have their field types checked; other
                // composites are walked without a field check.
                if (underlying.IsUserDefinedClass() || underlying.IsCluster())
                {
                    ValidateFields(underlying);
                }
                // Continuing the base walk lets fields that are themselves clusters or arrays have
                // their own contents checked.
                base.VisitComposite(type);
            }

            /// <inheritdoc/>
            public override void VisitConstraintsProperty(IReadOnlyCollection<NIType> type)
            {
                // Each constraint type is checked before the base walk continues into the
                // constraints.
                ValidateConstraints(type);
                base.VisitConstraintsProperty(type);
            }

            /// <inheritdoc/>
            public override void VisitVariableArray(VisitedNIType type)
            {
                // The element type is checked at the array node itself, then the base walk
                // descends into it.
                VisitArray(type);
                base.VisitVariableArray(type);
            }

            /// <inheritdoc/>
            public override void VisitSizedArray(VisitedNIType type)
            {
                VisitArray(type);
                base.VisitSizedArray(type);
            }

            private void VisitArray(VisitedNIType type)
            {
                // Check element type for array types now, to avoid the check of the arrays being
                // called discretely from the main walk method.
                UpdateValidityForType(type.VisitedType.GetElementType());
            }

            private void ValidateFields(NIType type)
            {
                foreach (var field in type.GetFields())
                {
                    UpdateValidityForType(field.GetDataType());
                }
            }

            private void UpdateValidity(bool latestValidity)
            {
                // AND-accumulation means a later true result can never restore validity after a
                // false one.
                _isValid &= latestValidity;
            }

            private bool IsSupportedType(NIType type)
            {
                return _isValidDelegate(type);
            }

            private void ValidateConstraints(IReadOnlyCollection<NIType> type)
            {
                foreach (var item in type)
                {
                    UpdateValidityForType(item);
                }
            }

            private void UpdateValidityForType(NIType typeToCheck)
            {
                UpdateValidity(IsSupportedType(typeToCheck));
            }
        }
    }
}
