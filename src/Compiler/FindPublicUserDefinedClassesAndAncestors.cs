using System;
using System.Collections.Generic;
using NationalInstruments.Compiler;
using NationalInstruments.DataTypes;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Helper class to find all NIType classes in an NIType chain (the type, the source-based type, and the implementation-based type).
    /// </summary>
    internal static class FindPublicUserDefinedClassesAndAncestors
    {
        /// <summary>
        /// Find all NIType classes in the given NIType chain.
        /// </summary>
        /// <param name="type">The NIType to check</param>
        /// <param name="typeInfoAggregator">Helper which allows us to query NI classes.</param>
        public static IEnumerable<NIType> Find(NIType type, NativeSourceBasedTypeInfoAggregator typeInfoAggregator)
        {
            return FindPublicUserDefinedClassesAndAncestorsWalker.FindAllUserDefinedClassesAndAncestors(type, typeInfoAggregator);
        }

        /// <summary>
        /// Walker that reports every user-defined class it reaches, together with each of its
        /// ancestors, and records their runtime names in the aggregator while walking.
        /// </summary>
        internal sealed class FindPublicUserDefinedClassesAndAncestorsWalker : RecursiveTypeSafeWalker
        {
            private readonly Action<NIType> _userDefinedClassesAction;

            private FindPublicUserDefinedClassesAndAncestorsWalker(Action<NIType> userDefinedClassesAction, NativeSourceBasedTypeInfoAggregator typeInfo)
            {
                TypeInfo = typeInfo;
                _userDefinedClassesAction = userDefinedClassesAction;
            }

            private static void InspectCore(NIType type, Action<NIType> userDefinedClassesAction, NativeSourceBasedTypeInfoAggregator typeInfo)
            {
                var walker = new FindPublicUserDefinedClassesAndAncestorsWalker(userDefinedClassesAction, typeInfo);
                walker.DispatchToType(new VisitedNIType(type));
            }

            /// <summary>
            /// Find all NIType classes in the given NIType chain.
            /// </summary>
            /// <param name="type">The NIType to check</param>
            /// <param name="typeInfo">Helper which allows us to query NI classes.</param>
            public static IEnumerable<NIType> FindAllUserDefinedClassesAndAncestors(NIType type, NativeSourceBasedTypeInfoAggregator typeInfo)
            {
                // Results are kept in visit order and are not de-duplicated, so a class reached
                // along two paths appears twice.
                var userDefinedClasses = new List<NIType>();
                InspectCore(type, userDefinedClasses.Add, typeInfo);
                return userDefinedClasses;
            }

            private NativeSourceBasedTypeInfoAggregator TypeInfo { get; set; }

            public override void VisitTypedef(VisitedNIType type)
            {
                // The typedef's children are looked up against the typedef's own dependencies, and
                // the previous info is restored afterwards so later siblings use the parent's. A
                // null child info makes every lookup below it a no-op.
                var before = TypeInfo;
                TypeInfo = TypeInfo?.GetChildTypeInfo(type.VisitedType);
                base.VisitTypedef(type);
                TypeInfo = before;
            }

            public override void VisitComposite(VisitedNIType type)
            {
                if (type.TypeWithAttributes.IsUserDefinedClass())
                {
                    var currentClass = type.TypeWithAttributes;
                    var currentTypeInfo = TypeInfo;
                    // The walk stops at GObject or void, so the common root is never reported or
                    // cached. Each ancestor is looked up in the child info of the class below it,
                    // because the base class's dependency is recorded in that class's cached
                    // dependencies.
                    while (!currentClass.IsGObject() && !currentClass.IsVoid())
                    {
                        _userDefinedClassesAction.Invoke(currentClass);
                        currentTypeInfo?.CacheClassRuntimeName(currentClass);
                        currentTypeInfo = currentTypeInfo?.GetChildTypeInfo(currentClass);
                        currentClass = currentClass.GetBaseType();
                    }
                }
                else
                {
                    // There are currently no cases where a class would contain another class as a direct descendant
                    // We will still visit the composite in case there is a source or implementation based type
                    base.VisitComposite(type);
                }
            }

            public override void VisitAttributed(VisitedNIType type)
            {
                // Top-level plugin types are not descended into.
                if (!type.VisitedType.IsTopLevelPluginType())
                {
                    base.VisitAttributed(type);
                }
            }

            // Do not need to go inside function types yet.
            public override void VisitFunction(VisitedNIType type)
            {
            }
        }
    }
}
