/*
 * Keeps a cache of connector pane information keyed by qualified name, and serves pane settings,
 * parameter settings and parameter names from it. On a miss, the async getters await the injected
 * delegate, build the info from the compile signature it returns and cache it. If no signature
 * comes back, they return a fixed default and cache nothing. UpdateConnectorPaneInfoAsync reads
 * the current values through those getters and then overwrites the entry.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Linking;

namespace NationalInstruments.NativeTarget.Compiler
{
    internal class NativeConnectorPaneInfoMapping : IConnectorPaneInfoMapping 
    {
        /// <summary>
        /// Awaited on a cache miss with the root name and signature; a null result makes the caller
        /// fall back to its default value.
        /// </summary>
        private readonly GetCompileSignature _getCompileSignature;

        /// <summary>
        /// Every read and write locks on this dictionary itself, and no lock is held across an
        /// await.
        /// </summary>
        private readonly Dictionary<ExtendedQualifiedName, NativeConnectorPaneInfo> _connectorPaneMap = new Dictionary<ExtendedQualifiedName, NativeConnectorPaneInfo>();

        public NativeConnectorPaneInfoMapping(GetCompileSignature getCompileSignature)
        {
            _getCompileSignature = getCompileSignature;
        }

        /// <summary>
        /// Returns true when the new pane settings or any parameter setting differ from what the
        /// mapping reports now; names and checksum are not compared. The new info is stored whether
        /// or not anything changed.
        /// </summary>
        public async Task<bool> UpdateConnectorPaneInfoAsync(ExtendedQualifiedName viName,
            ConnectorPaneSettings connectorPaneSettings, uint[] parameterSettings, string[] names, int checksum)
        {
            ConnectorPaneSettings originalConnectorPaneSettings = await GetConnectorPaneSettingsAsync(viName, NIType.Unset);
            bool hasChanged = connectorPaneSettings != originalConnectorPaneSettings;
            // Stops at the first differing parameter and does not run when the pane settings
            // already differ; with three parameters where index 1 differs, indexes 0 and 1 are
            // read and index 2 is skipped.
            for (int index = 0; !hasChanged && index < parameterSettings.Length; ++index)
            {
                // Direction and passing rule come from the new flags, and they also choose the
                // default returned when nothing is stored or available.
                bool isOutput = NativeConnectorPaneInfo.IsOutputFromParameterSettings(parameterSettings[index]);
                NIParameterPassingRule passingRule =
                    NativeConnectorPaneInfo.GetParameterPassingRuleFromParameterSettings(parameterSettings[index]);
                uint originalParameterSettings =
                    await GetParameterSettingsAsync(viName, NIType.Unset, index, isOutput, passingRule);
                hasChanged = parameterSettings[index] != originalParameterSettings;
            }

            lock (_connectorPaneMap)
            {
                _connectorPaneMap[viName] = new NativeConnectorPaneInfo(connectorPaneSettings, parameterSettings, names, checksum);
            }
            return hasChanged;
        }
        
        public Task<uint> GetParameterSettingsAsync(ExtendedQualifiedName dfirRootName, NIType signature, int connectorPaneIndex, bool isOutput, NIParameterPassingRule parameterPassingRule)
        {
            return GetConnectorPaneValueOrDefaultAsync(dfirRootName, signature,
                x => x.GetParameterSettings(connectorPaneIndex, isOutput, parameterPassingRule),
                NativeConnectorPaneInfo.GetDefaultParameterSettings(isOutput, parameterPassingRule));
        }

        /// <summary>
        /// Looks only at the cache and never calls the delegate; the signature argument is not
        /// used.
        /// </summary>
        public bool TryGetExistingConnectorPaneSettingsAsync(ExtendedQualifiedName dfirRootName, NIType signature, out ConnectorPaneSettings result)
        {
            return TryGetExistingConnectorPaneValueOrDefault(dfirRootName, signature,
                x => x.ConnectorPaneSettings, new ConnectorPaneSettings(512), out result);
        }

        private bool TryGetExistingConnectorPaneValueOrDefault<T>(ExtendedQualifiedName dfirRootName,
            NIType signature, System.Func<NativeConnectorPaneInfo, T> valueGetter, T defaultValue, out T result)
        {
            lock (_connectorPaneMap)
            {
                if (_connectorPaneMap.TryGetValue(dfirRootName, out var connectorPaneInfo))
                {
                    result = valueGetter(connectorPaneInfo);
                    return true;
                }
            }

            result = defaultValue;
            return false;
        }

        public Task<ConnectorPaneSettings> GetConnectorPaneSettingsAsync(ExtendedQualifiedName dfirRootName, NIType signature)
        {
            return GetConnectorPaneValueOrDefaultAsync(dfirRootName, signature,
                x => x.ConnectorPaneSettings, new ConnectorPaneSettings(512));
        }

        /// <summary>
        /// The lock is released before the await, because C# does not allow awaiting inside a lock,
        /// and is taken again to store the new entry.
        /// </summary>
        private async Task<T> GetConnectorPaneValueOrDefaultAsync<T>(ExtendedQualifiedName dfirRootName, NIType signature, System.Func<NativeConnectorPaneInfo, T> valueGetter, T defaultValue)
        {
            lock (_connectorPaneMap)
            {
                if (_connectorPaneMap.TryGetValue(dfirRootName, out var connectorPaneInfo))
                {
                    return valueGetter(connectorPaneInfo);
                }
            }

            var compileSignature = await _getCompileSignature(dfirRootName, signature);
            if (compileSignature != null)
            {
                lock (_connectorPaneMap)
                {
                    var connectorPaneInfo = compileSignature.CreateNativeConnectorPaneInfo();
                    // Replaces any entry stored for this name while the delegate was being
                    // awaited.
                    _connectorPaneMap[dfirRootName] = connectorPaneInfo;
                    return valueGetter(connectorPaneInfo);
                }
            }
            return defaultValue;
        }

        public Task<string> GetParameterNameAsync(ExtendedQualifiedName dfirRootName, NIType signature, int connectorPaneIndex)
        {
            return GetConnectorPaneValueOrDefaultAsync(dfirRootName, signature,
                x => x.GetParameterName(connectorPaneIndex), string.Empty);
        }
    }
}
