// Stand-in for the host framework's NIClassBuilder: defines a class (by value, or by reference) field by field.
using System.Collections.Generic;

namespace NationalInstruments.DataTypes
{
    public class NIClassBuilder : NITypeBuilder
    {
        private readonly List<NIType> _fields = new List<NIType>();

        public NIClassBuilder(string name, bool isReferenceClass)
        {
            Name = name;
            IsReferenceClass = isReferenceClass;
        }

        public string Name { get; }

        public bool IsReferenceClass { get; }

        /// <summary>The class this one derives from (unset for none).</summary>
        public NIType BaseType { get; set; }

        /// <summary>The component that defines the class.</summary>
        public string ComponentName { get; set; }

        public NIClassBuilder DefineField(NIType type, string name)
        {
            _fields.Add(NITypeExtensions.MakeField(type, name));
            return this;
        }

        public override NIType CreateType() =>
            new NIType(new NITypeData { Kind = NITypeKind.Class, Name = Name, BaseType = BaseType, Children = _fields.ToArray() })
                .WithAttribute("ReferenceClass", IsReferenceClass)
                .WithAttribute("Component", ComponentName);
    }
}
