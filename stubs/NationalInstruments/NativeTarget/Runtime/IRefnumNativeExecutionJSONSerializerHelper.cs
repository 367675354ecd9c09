// Stand-in for the host framework's refnum helper contract: a part that gives the runtime information of the refnum kinds it takes.
using NationalInstruments.DataTypes;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>
    /// Gives the runtime engine's information for the refnum types it handles; the type
    /// serialization imports every such part and asks the one that handles a refnum type.
    /// </summary>
    public interface IRefnumNativeExecutionJSONSerializerHelper
    {
        /// <summary>True when this helper gives the information of <paramref name="refnumType"/>.</summary>
        bool HandlesRefnumType(NIType refnumType);

        /// <summary>The runtime information of a refnum type this helper handles.</summary>
        RefnumNativeExecutionInformation GetNativeExecutionInformation(NIType refnumType);
    }
}
