// Stand-in for the host framework's NIFunctionBuilder: defines a function (method signature).
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.DataTypes
{
    public class NIFunctionBuilder : NITypeBuilder
    {
        private readonly List<NIParameterBuilder> _parameters = new List<NIParameterBuilder>();

        public NIFunctionBuilder(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>Whether the function is static (not a member called on an instance).</summary>
        public bool IsStatic { get; set; }

        /// <summary>The builder of the class the function belongs to, or null.</summary>
        public NITypeBuilder DeclaringTypeBuilder { get; set; }

        /// <summary>True when a parameter takes a class, so calls dispatch on the object passed.</summary>
        public bool IsDynamicDispatchMethod() => _parameters.Any(p => p.DataType.IsClass());

        /// <summary>Adds a parameter, in order.</summary>
        public NIParameterBuilder DefineParameter(NIType type, string name, NIParameterPassingRule input, NIParameterPassingRule output)
        {
            var parameter = new NIParameterBuilder(type, name) { InputParameterPassingRule = input, OutputParameterPassingRule = output };
            _parameters.Add(parameter);
            return parameter;
        }

        /// <summary>Adds a parameter whose type <paramref name="typeBuilder"/> makes, in order.</summary>
        public NIParameterBuilder DefineParameter(NITypeBuilder typeBuilder, string name, NIParameterPassingRule input, NIParameterPassingRule output)
        {
            var parameter = new NIParameterBuilder(typeBuilder, name) { InputParameterPassingRule = input, OutputParameterPassingRule = output };
            _parameters.Add(parameter);
            return parameter;
        }

        /// <summary>Sets the class the function belongs to.</summary>
        public void SetDeclaringType(NIType declaringType)
        {
            _declaringType = declaringType;
        }

        /// <summary>Sets the builder of the function's return type.</summary>
        public void SetReturnTypeBuilder(NITypeBuilder returnTypeBuilder)
        {
            _returnTypeBuilder = returnTypeBuilder;
        }

        private NIType _declaringType;
        private NITypeBuilder _returnTypeBuilder;

        public override NIType CreateType()
        {
            var type = WithAttributes(new NIType(new NITypeData
            {
                Kind = NITypeKind.Function,
                Name = Name,
                Children = _parameters.Select(p => p.CreateType()).ToArray(),
            }));
            if (_returnTypeBuilder != null)
            {
                type = type.WithAttribute(NITypeQueryExtensions.ReturnTypeAttributeName, _returnTypeBuilder.CreateType());
            }
            if (!_declaringType.IsUnset())
            {
                type = type.WithAttribute(NITypeQueryExtensions.DeclaringTypeAttributeName, _declaringType);
            }
            else if (DeclaringTypeBuilder != null)
            {
                type = type.WithAttribute(NITypeQueryExtensions.DeclaringTypeAttributeName, DeclaringTypeBuilder.CreateType());
            }
            return IsStatic ? type.WithAttribute("IsStatic", true) : type;
        }
    }
}
