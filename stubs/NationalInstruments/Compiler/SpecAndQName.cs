// Stand-in for the host framework's SpecAndQName: a build spec and the name of the item built with it;
// the identity of a built package (equal when the names and target compilers are).
using System;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Linking;

namespace NationalInstruments.Compiler
{
    [Serializable]
    public class SpecAndQName : IRuntimeEntityIdentity, IEquatable<SpecAndQName>, IComparable
    {
        [NonSerialized]
        private readonly BuildSpec _buildSpec;

        public SpecAndQName(BuildSpec buildSpec, ExtendedQualifiedName qualifiedName)
        {
            _buildSpec = buildSpec;
            QualifiedName = qualifiedName;
        }

        public BuildSpec BuildSpec => _buildSpec;

        public ExtendedQualifiedName QualifiedName { get; }

        /// <summary>The name the runtime engine knows the item by ("component::name", the name below the build spec's target).</summary>
        public string RuntimeName => QualifiedName == null ? string.Empty : QualifiedName.EditorNameToRuntimeName(BuildSpec?.TargetName).DfirRootNameToRuntimeString();

        /// <summary>The name the editor knows the item by: its runtime name under the build spec's target, as the plug-in names executables.</summary>
        public string EditorName => QualifiedName == null ? string.Empty : ExtendedQualifiedNameHelper.RuntimeNameToEditorName(RuntimeName, BuildSpec?.TargetName);

        /// <summary>The component the item belongs to.</summary>
        public string ComponentName => QualifiedName?.ComponentName ?? ExtendedQualifiedName.NoComponent;

        public bool Equals(SpecAndQName other) =>
            other != null && Equals(QualifiedName, other.QualifiedName) && ReferenceEquals(BuildSpec?.TargetCompiler, other.BuildSpec?.TargetCompiler);

        public override bool Equals(object obj) => Equals(obj as SpecAndQName);

        public override int GetHashCode() => QualifiedName?.GetHashCode() ?? 0;

        public int CompareTo(object obj) => string.CompareOrdinal(ToString(), obj?.ToString());

        public override string ToString() => QualifiedName?.ToString() ?? string.Empty;
    }
}
