using NationalInstruments.Dfir;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Delegate that is used to register for a property node instance type check.
    /// </summary>
    /// <returns>true if this node is executed in the RT sytem</returns>
    public delegate bool PropertyNodeInstanceTypeChecker(PropertyNode node);
}
