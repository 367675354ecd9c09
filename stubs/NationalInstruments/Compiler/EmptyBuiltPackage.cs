// Stand-in for the host framework's EmptyBuiltPackage: a built package with no binary, for items that compile to nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using NationalInstruments.ExecutionFramework;

namespace NationalInstruments.Compiler
{
    [Serializable]
    public class EmptyBuiltPackage : IBuiltPackage, ISerializable
    {
        private readonly List<SpecAndQName> _dependencies;

        public EmptyBuiltPackage(SpecAndQName identity, string targetIdentity, IEnumerable<SpecAndQName> dependencies)
        {
            RuntimeEntityIdentity = identity;
            TargetIdentity = targetIdentity;
            _dependencies = dependencies.ToList();
        }

        protected EmptyBuiltPackage(SerializationInfo info, StreamingContext context)
        {
            RuntimeEntityIdentity = (SpecAndQName)info.GetValue("RuntimeEntityIdentity", typeof(SpecAndQName));
            TargetIdentity = info.GetString("TargetIdentity");
            Token = (BuiltPackageToken)info.GetValue("Token", typeof(BuiltPackageToken));
            _dependencies = (List<SpecAndQName>)info.GetValue("Dependencies", typeof(List<SpecAndQName>));
        }

        public IRuntimeEntityIdentity RuntimeEntityIdentity { get; }

        public BuiltPackageToken Token { get; set; }

        public string TargetIdentity { get; }

        public virtual bool IsPackageValid => true;

        public byte[] GetBinary() => new byte[0];

        public IEnumerable<IRuntimeEntityIdentity> GetDependencies() => _dependencies.Cast<IRuntimeEntityIdentity>();

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("RuntimeEntityIdentity", RuntimeEntityIdentity);
            info.AddValue("TargetIdentity", TargetIdentity);
            info.AddValue("Token", Token);
            info.AddValue("Dependencies", _dependencies);
        }
    }
}
