// Stand-in for the host framework's RecursiveTypeSafeWalker: walks a type and the types inside it (fields of
// clusters and classes, elements of arrays, parameters of functions, what typedefs and attributed types
// wrap), one Visit method per kind; each Visit method's base walks on into the types inside.
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.DataTypes
{
    public abstract class RecursiveTypeSafeWalker
    {
        /// <summary>
        /// Sends the type to its Visit method: attributed types (types carrying attributes) to
        /// <see cref="VisitAttributed"/>, then typedefs, clusters and classes, arrays, functions; other
        /// types have nothing inside and are not visited.
        /// </summary>
        protected virtual void DispatchToType(VisitedNIType type)
        {
            var visited = type.VisitedType;
            if (visited.Data.Attributes.Length > 0)
            {
                VisitAttributed(type);
            }
            else if (visited.IsTypedef())
            {
                VisitTypedef(type);
            }
            else if (visited.IsCluster() || visited.IsClass())
            {
                VisitComposite(type);
            }
            else if (visited.IsFixedSizeArray())
            {
                VisitSizedArray(type);
            }
            else if (visited.IsArray())
            {
                VisitVariableArray(type);
            }
            else if (visited.IsFunction())
            {
                VisitFunction(type);
            }
        }

        /// <summary>Walks on into the type without its attributes.</summary>
        public virtual void VisitAttributed(VisitedNIType type) =>
            DispatchToType(new VisitedNIType(type.VisitedType.With(d => d.Attributes = new KeyValuePair<string, object>[0]), type.TypeWithAttributes));

        /// <summary>Walks on into the type the typedef names.</summary>
        public virtual void VisitTypedef(VisitedNIType type) =>
            DispatchToType(new VisitedNIType(type.VisitedType.GetUnderlyingType(), type.TypeWithAttributes));

        /// <summary>Visits the types of the fields as the composite's constraints, then walks on into each.</summary>
        public virtual void VisitComposite(VisitedNIType type)
        {
            var fields = type.VisitedType.GetFields().Select(f => f.GetDataType()).ToList();
            VisitConstraintsProperty(fields);
            foreach (var field in fields)
            {
                DispatchToType(new VisitedNIType(field));
            }
        }

        public virtual void VisitVariableArray(VisitedNIType type) => DispatchToType(new VisitedNIType(type.VisitedType.GetElementType()));

        public virtual void VisitSizedArray(VisitedNIType type) => DispatchToType(new VisitedNIType(type.VisitedType.GetElementType()));

        /// <summary>Walks on into the types of the parameters.</summary>
        public virtual void VisitFunction(VisitedNIType type)
        {
            foreach (var parameter in type.VisitedType.GetParameters().ToList())
            {
                DispatchToType(new VisitedNIType(parameter.GetDataType()));
            }
        }

        /// <summary>Visits the types a composite is made of (the walk into them is VisitComposite's).</summary>
        public virtual void VisitConstraintsProperty(IReadOnlyCollection<NIType> type)
        {
        }
    }
}
