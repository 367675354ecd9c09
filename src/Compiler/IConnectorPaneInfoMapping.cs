using System;
using System.Linq;
using NationalInstruments.Linking;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.DataTypes;
using System.Threading.Tasks;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// An optional interface for Components.  Implement this interface if your component has a non-trivial mapping from
    /// parameters and parameter positions to connector pane indexes.
    /// </summary>
    public interface IConnectorPaneInfoMapping
    {
        /// <summary>
        /// Given the DFIR root name and the index in the connector pane this function should return the DataValueFlags
        /// corresponding to that terminal.  Most fields accessed by this function should - under normal circumstances -
        /// be pulled from the existing ConnectorPaneSettings method as below.
        /// 
        /// This function returns a <see cref="UInt32"/> because other than for implementing this interface for VIA
        /// components, external customers should not depend upon a <see cref="DataValueFlags"/> type as it is not (and
        /// should not) be public.
        /// </summary>
        Task<uint> GetParameterSettingsAsync(ExtendedQualifiedName dfirRootName, NIType signature, int connectorPaneIndex, bool isOutput, NIParameterPassingRule parameterPassingRule);

        /// <summary>
        /// Given the DFIR root name this function should return the default connector pane settings corresponding to that
        /// name.  This is used for a wide variety of intermeadiary compilation processes.
        /// </summary>
        Task<ConnectorPaneSettings> GetConnectorPaneSettingsAsync(ExtendedQualifiedName dfirRootName, NIType signature);

        /// <summary>
        /// Given the DFIR root name and the index in the connector pane this function should return the display name of
        /// the terminal.
        /// </summary>
        Task<string> GetParameterNameAsync(ExtendedQualifiedName dfirRootName, NIType signature, int connectorPaneIndex);
    }
}
