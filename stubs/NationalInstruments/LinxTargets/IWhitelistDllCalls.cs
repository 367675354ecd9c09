// Stand-in for the host framework's IWhitelistDllCalls: a feature that names the shared libraries VIs may call.
using System.Collections.Generic;

namespace NationalInstruments.LinxTargets
{
    public interface IWhitelistDllCalls
    {
        /// <summary>The libraries a running VI may call.</summary>
        IEnumerable<string> AllowedDlls { get; }
    }
}
