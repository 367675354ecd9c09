// Stand-in for the host framework's NIEventBuilder: an event of a refnum class being built.
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.DataTypes
{
    /// <summary>Builds an event: a function type, marked as an event, whose parameters are the event's data.</summary>
    public class NIEventBuilder : NITypeBuilder
    {
        private readonly List<NIParameterBuilder> _parameters = new List<NIParameterBuilder>();

        public NIEventBuilder(string name, NIAccessScope accessScope)
        {
            Name = name;
            AccessScope = accessScope;
        }

        public string Name { get; }

        public NIAccessScope AccessScope { get; }

        /// <summary>Adds a parameter whose type <paramref name="typeBuilder"/> makes, in order.</summary>
        public NIParameterBuilder DefineParameter(NITypeBuilder typeBuilder, string name, NIParameterPassingRule input, NIParameterPassingRule output)
        {
            var parameter = new NIParameterBuilder(typeBuilder, name) { InputParameterPassingRule = input, OutputParameterPassingRule = output };
            _parameters.Add(parameter);
            return parameter;
        }

        public override NIType CreateType() => WithAttributes(new NIType(new NITypeData
        {
            Kind = NITypeKind.Function,
            Name = Name,
            Children = _parameters.Select(p => p.CreateType()).ToArray(),
        })).WithAttribute(RefnumAttributes.IsEventAttributeName, true);
    }
}
