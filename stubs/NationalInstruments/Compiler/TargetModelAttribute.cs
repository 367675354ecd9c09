// Stand-in for the host framework's TargetModelAttribute: names the target model a target services class is for.
using System;

namespace NationalInstruments.Compiler
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class TargetModelAttribute : Attribute
    {
        public TargetModelAttribute(string targetModelName, Type servicesType, int priority, Type serviceInterface)
        {
            TargetModelName = targetModelName;
            ServicesType = servicesType;
            Priority = priority;
            ServiceInterface = serviceInterface;
        }

        /// <summary>Names the target model with priority 0.</summary>
        public TargetModelAttribute(string targetModelName, Type servicesType, Type serviceInterface)
            : this(targetModelName, servicesType, 0, serviceInterface)
        {
        }

        public string TargetModelName { get; }

        public Type ServicesType { get; }

        public int Priority { get; }

        public Type ServiceInterface { get; }
    }
}
