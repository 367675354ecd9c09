using NationalInstruments.Compiler.Types;
using NationalInstruments.Core;
using NationalInstruments.DataValues;
using NationalInstruments.Linking;
using NationalInstruments.LiveUI;
using NationalInstruments.LiveUI.PanelRuntime;
using NationalInstruments.Restricted.NativeTarget.Runtime;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.DataTypes;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// Runtime qualified name for running in the Native Emulation System
    /// </summary>
    public interface INativeRuntimePanelInfo
    {
        /// <summary>
        /// The front panel xml definition
        /// </summary>
        string FrontPanelXml { get; }
        /// <summary>
        /// The runtime guid
        /// </summary>
        string RuntimeIdentity { get; }
    }
}
