// Stand-in for the host framework's NIFieldAccessPolicies: read/write access of a field or property.
using System;

namespace NationalInstruments.DataTypes
{
    [Flags]
    public enum NIFieldAccessPolicies
    {
        Default = 0,
        Read = 1,
        Write = 2,
        ReadOnly = Read,
        WriteOnly = Write,
        ReadWrite = Read | Write,
    }
}
