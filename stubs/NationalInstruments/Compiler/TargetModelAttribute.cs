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

        public string TargetModelName { get; }

        public Type ServicesType { get; }

        public int Priority { get; }

        public Type ServiceInterface { get; }
    }
}
