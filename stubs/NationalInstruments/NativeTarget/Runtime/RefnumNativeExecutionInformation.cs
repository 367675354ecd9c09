// Stand-in for the host framework's runtime information of a refnum type: its kind and what else is serialized with it.
namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>
    /// What the runtime engine is told about a refnum type: the kind of refnum (or, for an
    /// execution reference, the class of object it refers to) and an extra string serialized with it.
    /// </summary>
    public sealed class RefnumNativeExecutionInformation
    {
        private RefnumNativeExecutionInformation(RefnumKind kind, ExecutionReferenceNativeClassId? executionReferenceClassId, string additionalString)
        {
            Kind = kind;
            ExecutionReferenceClassId = executionReferenceClassId;
            AdditionalStringToSerialize = additionalString;
        }

        /// <summary>The kind of refnum.</summary>
        public RefnumKind Kind { get; }

        /// <summary>For an execution reference, the class of object it refers to; otherwise null.</summary>
        public ExecutionReferenceNativeClassId? ExecutionReferenceClassId { get; }

        /// <summary>The extra string serialized with the refnum, or null.</summary>
        public string AdditionalStringToSerialize { get; }

        public static RefnumNativeExecutionInformation FormRefnumInfoForRefnum(RefnumKind kind) =>
            new RefnumNativeExecutionInformation(kind, null, null);

        public static RefnumNativeExecutionInformation FormRefnumInfoForRefnumWithAdditionalStringToSerialize(RefnumKind kind, string additionalString) =>
            new RefnumNativeExecutionInformation(kind, null, additionalString);

        public static RefnumNativeExecutionInformation FormRefnumInfoForExecutionReference(ExecutionReferenceNativeClassId classId) =>
            new RefnumNativeExecutionInformation(RefnumKind.ExecutionReference, classId, null);
    }
}
