// Stand-in for the host framework's RecursiveTypeSafeWalker: walks a type and the types inside it (fields of
// clusters and classes, elements of arrays), calling a visit method per kind.
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.DataTypes
{
    public abstract class RecursiveTypeSafeWalker
    {
        /// <summary>Calls the visit method of the type's kind.</summary>
        protected virtual void DispatchToType(VisitedNIType type)
        {
            var underlying = type.VisitedType;
            if (underlying.IsCluster() || underlying.IsClass())
            {
                VisitComposite(type);
            }
            else if (underlying.IsArray())
            {
                if (underlying.IsFixedSizeArray())
                {
                    VisitSizedArray(type);
                }
                else
                {
                    VisitVariableArray(type);
                }
            }
        }

        /// <summary>Walks the fields of a cluster or class.</summary>
        public virtual void VisitComposite(VisitedNIType type)
        {
            var fields = type.VisitedType.GetFields().Select(f => f.GetDataType()).ToList();
            VisitConstraintsProperty(fields);
            foreach (var field in fields)
            {
                DispatchToType(new VisitedNIType(field));
            }
        }

        /// <summary>Visits the types a composite is made of.</summary>
        public virtual void VisitConstraintsProperty(IReadOnlyCollection<NIType> type)
        {
        }

        public virtual void VisitVariableArray(VisitedNIType type) => DispatchToType(new VisitedNIType(type.VisitedType.GetElementType()));

        public virtual void VisitSizedArray(VisitedNIType type) => DispatchToType(new VisitedNIType(type.VisitedType.GetElementType()));
    }
}
