// Stand-in for the host framework's CompileSignature: what callers of a compiled item see of it
// (name, parameters, reentrancy, threading, inlining, calling convention); compared by value.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.Linking;

namespace NationalInstruments.Compiler
{
    [Serializable]
    public class CompileSignature : ISerializable
    {
        [NonSerialized]
        private readonly List<CompileSignatureParameter> _parameters;

        public CompileSignature(ExtendedQualifiedName functionName, IEnumerable<CompileSignatureParameter> parameters, Reentrancy reentrancy,
            bool isYielding, bool isFunctional, ThreadAffinity threadAffinity, bool shouldAlwaysInline, bool mayWantToInline,
            ExecutionPriority priority, CallingConvention callingConvention)
        {
            FunctionName = functionName;
            _parameters = (parameters ?? Enumerable.Empty<CompileSignatureParameter>()).ToList();
            Reentrancy = reentrancy;
            IsYielding = isYielding;
            IsFunctional = isFunctional;
            ThreadAffinity = threadAffinity;
            ShouldAlwaysInline = shouldAlwaysInline;
            MayWantToInline = mayWantToInline;
            Priority = priority;
            CallingConvention = callingConvention;
        }

        protected CompileSignature(SerializationInfo info, StreamingContext context)
        {
            FunctionName = (ExtendedQualifiedName)info.GetValue("FunctionName", typeof(ExtendedQualifiedName));
            _parameters = new List<CompileSignatureParameter>();
            Reentrancy = (Reentrancy)info.GetValue("Reentrancy", typeof(Reentrancy));
            IsYielding = info.GetBoolean("IsYielding");
            IsFunctional = info.GetBoolean("IsFunctional");
            ThreadAffinity = (ThreadAffinity)info.GetValue("ThreadAffinity", typeof(ThreadAffinity));
            ShouldAlwaysInline = info.GetBoolean("ShouldAlwaysInline");
            MayWantToInline = info.GetBoolean("MayWantToInline");
            Priority = (ExecutionPriority)info.GetValue("Priority", typeof(ExecutionPriority));
            CallingConvention = (CallingConvention)info.GetValue("CallingConvention", typeof(CallingConvention));
        }

        public ExtendedQualifiedName FunctionName { get; }

        public IEnumerable<CompileSignatureParameter> Parameters => _parameters;

        public Reentrancy Reentrancy { get; }

        public bool IsYielding { get; }

        public bool IsFunctional { get; }

        public ThreadAffinity ThreadAffinity { get; }

        public bool ShouldAlwaysInline { get; }

        public bool MayWantToInline { get; }

        public ExecutionPriority Priority { get; }

        public CallingConvention CallingConvention { get; }

        /// <summary>The type the signature stands for: unset for functions, the type for type signatures.</summary>
        public virtual NIType SignatureType => NIType.Unset;

        /// <summary>
        /// Whether the parameters on the connector pane (call index 0 or more), by call index, have the types of
        /// <paramref name="methodType"/>'s parameters, in order: a caller sees only the pane.
        /// </summary>
        public bool MatchesSignature(NIType methodType)
        {
            var parameters = methodType.GetParameters().ToList();
            var onPane = _parameters.Where(c => c.CallIndex >= 0).OrderBy(c => c.CallIndex).ToList();
            return parameters.Count == onPane.Count
                && parameters.Zip(onPane, (p, c) => p.GetDataType().Equals(c.ParameterType)).All(x => x);
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("FunctionName", FunctionName);
            info.AddValue("Reentrancy", Reentrancy);
            info.AddValue("IsYielding", IsYielding);
            info.AddValue("IsFunctional", IsFunctional);
            info.AddValue("ThreadAffinity", ThreadAffinity);
            info.AddValue("ShouldAlwaysInline", ShouldAlwaysInline);
            info.AddValue("MayWantToInline", MayWantToInline);
            info.AddValue("Priority", Priority);
            info.AddValue("CallingConvention", CallingConvention);
        }

        /// <summary>Whether the fields of <paramref name="other"/> equal this signature's.</summary>
        protected virtual bool EqualsFields(CompileSignature other) =>
            other != null && Equals(FunctionName, other.FunctionName) && Reentrancy == other.Reentrancy && IsYielding == other.IsYielding
            && IsFunctional == other.IsFunctional && ThreadAffinity == other.ThreadAffinity && ShouldAlwaysInline == other.ShouldAlwaysInline
            && MayWantToInline == other.MayWantToInline && Priority == other.Priority && CallingConvention == other.CallingConvention
            && _parameters.Count == other._parameters.Count
            && _parameters.Zip(other._parameters, (a, b) => a.ParameterType.Equals(b.ParameterType) && a.CallIndex == b.CallIndex
                && a.InputPassingRule == b.InputPassingRule && a.OutputPassingRule == b.OutputPassingRule).All(x => x);

        public override bool Equals(object obj) => obj != null && obj.GetType() == GetType() && EqualsFields((CompileSignature)obj);

        public override int GetHashCode() => (FunctionName?.GetHashCode() ?? 0) ^ _parameters.Count ^ ((int)Reentrancy << 8) ^ (ShouldAlwaysInline ? 1 << 16 : 0);
    }
}
