// Stand-in for the host framework's RecursiveTypeSafeWalker: walks a type and everything inside it,
// one Visit method per kind of type; each Visit method's base walks on into the types inside.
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

        /// <summary>Walks on into the types of the fields.</summary>
        public virtual void VisitComposite(VisitedNIType type)
        {
            foreach (var field in type.VisitedType.GetFields().ToList())
            {
                DispatchToType(new VisitedNIType(field.GetDataType()));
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

        /// <summary>Walks on into each constraint type.</summary>
        public virtual void VisitConstraintsProperty(IReadOnlyCollection<NIType> constraints)
        {
            foreach (var constraint in constraints)
            {
                DispatchToType(new VisitedNIType(constraint));
            }
        }
    }
}
