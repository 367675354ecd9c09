// Stand-in for the host framework's DfirRootRuntimeType: what kind of item a root is, which picks its compile handler.
using System;

namespace NationalInstruments.Dfir
{
    [Serializable]
    public sealed class DfirRootRuntimeType : IEquatable<DfirRootRuntimeType>
    {
        public static readonly DfirRootRuntimeType FunctionType = new DfirRootRuntimeType("FunctionType");
        public static readonly DfirRootRuntimeType TypeType = new DfirRootRuntimeType("TypeType");
        public static readonly DfirRootRuntimeType DynamicApiType = new DfirRootRuntimeType("DynamicApiType");
        public static readonly DfirRootRuntimeType LicenseDefinitionType = new DfirRootRuntimeType("LicenseDefinitionType");
        public static readonly DfirRootRuntimeType NonCompilingType = new DfirRootRuntimeType("NonCompilingType");
        public static readonly DfirRootRuntimeType GllType = new DfirRootRuntimeType("GllType");
        public static readonly DfirRootRuntimeType ApplicationComponentType = new DfirRootRuntimeType("ApplicationComponentType");
        public static readonly DfirRootRuntimeType BuiltGComponentType = new DfirRootRuntimeType("BuiltGComponentType");

        public DfirRootRuntimeType(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool Equals(DfirRootRuntimeType other) => other is object && Name == other.Name;

        public override bool Equals(object obj) => Equals(obj as DfirRootRuntimeType);

        public override int GetHashCode() => Name.GetHashCode();

        public static bool operator ==(DfirRootRuntimeType left, DfirRootRuntimeType right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(DfirRootRuntimeType left, DfirRootRuntimeType right) => !(left == right);

        public override string ToString() => Name;
    }
}
