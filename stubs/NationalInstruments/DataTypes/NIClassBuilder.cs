// Stand-in for the host framework's NIClassBuilder: defines a class (by value, or by reference) with its
// fields, methods, events and implemented interfaces.
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.DataTypes
{
    /// <summary>
    /// Builds a class. Members may be typed by builders (this one included); they are made when the
    /// class is. A class that refers back to itself while it is being made gets its type without
    /// members (its name and attributes). Methods and events are kept in the attributes
    /// <see cref="MethodsAttributeName"/> and <see cref="RefnumAttributes.EventsAttributeName"/>,
    /// implemented interfaces in <see cref="NITypeQueryExtensions.InterfacesAttributeName"/>.
    /// </summary>
    public class NIClassBuilder : NITypeBuilder
    {
        public const string MethodsAttributeName = "NI.Methods";

        private readonly List<NIType> _fields = new List<NIType>();
        private readonly List<NIFieldBuilder> _fieldBuilders = new List<NIFieldBuilder>();
        private readonly List<NIFunctionBuilder> _methods = new List<NIFunctionBuilder>();
        private readonly List<NIEventBuilder> _events = new List<NIEventBuilder>();
        private readonly List<NIClassBuilder> _interfaces = new List<NIClassBuilder>();
        private bool _creating;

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

        /// <summary>The builders of the interfaces the class implements, in order.</summary>
        public IEnumerable<NIClassBuilder> InterfaceBuilders => _interfaces;

        public NIClassBuilder DefineField(NIType type, string name)
        {
            _fields.Add(NITypeExtensions.MakeField(type, name));
            return this;
        }

        /// <summary>Adds a field (a property) whose type <paramref name="typeBuilder"/> makes.</summary>
        public NIFieldBuilder DefineField(NITypeBuilder typeBuilder, string name, NIFieldAccessPolicies accessPolicy)
        {
            var field = new NIFieldBuilder(typeBuilder, name, accessPolicy);
            _fieldBuilders.Add(field);
            return field;
        }

        public NIEventBuilder DefineEvent(string name, NIAccessScope accessScope)
        {
            var eventBuilder = new NIEventBuilder(name, accessScope);
            _events.Add(eventBuilder);
            return eventBuilder;
        }

        public void DefineImplementedInterfaceFromExisting(NIClassBuilder interfaceBuilder)
        {
            _interfaces.Add(interfaceBuilder);
        }

        internal void AddMethod(NIFunctionBuilder method)
        {
            _methods.Add(method);
        }

        public override NIType CreateType()
        {
            var type = WithAttributes(new NIType(new NITypeData { Kind = NITypeKind.Class, Name = Name, BaseType = BaseType }))
                .WithAttribute("ReferenceClass", IsReferenceClass)
                .WithAttribute("Component", ComponentName);
            if (_creating)
            {
                return type;
            }
            _creating = true;
            try
            {
                var fields = _fields.Concat(_fieldBuilders.Select(f => f.CreateType())).ToArray();
                type = type.With(d => d.Children = fields);
                if (_interfaces.Count != 0)
                {
                    type = type.WithAttribute(NITypeQueryExtensions.InterfacesAttributeName, _interfaces.Select(i => i.CreateType()).ToArray());
                }
                if (_methods.Count != 0)
                {
                    type = type.WithAttribute(MethodsAttributeName, _methods.Select(m => m.CreateType()).ToArray());
                }
                if (_events.Count != 0)
                {
                    type = type.WithAttribute(RefnumAttributes.EventsAttributeName, _events.Select(e => e.CreateType()).ToArray());
                }
                return type;
            }
            finally
            {
                _creating = false;
            }
        }
    }
}
