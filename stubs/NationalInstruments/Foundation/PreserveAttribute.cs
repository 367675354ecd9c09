// Stand-in for the host framework's PreserveAttribute: keeps a type's members when the host's build trims code.
using System;

namespace NationalInstruments.Foundation
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class PreserveAttribute : Attribute
    {
        /// <summary>Keep every member, not only the type.</summary>
        public bool AllMembers { get; set; }
    }
}
