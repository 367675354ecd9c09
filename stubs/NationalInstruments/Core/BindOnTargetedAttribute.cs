// Stand-in for the host framework's BindOnTargetedAttribute: an envoy service factory that binds to an item only once it is targeted.
using System;

namespace NationalInstruments.Core
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class BindOnTargetedAttribute : Attribute
    {
    }
}
