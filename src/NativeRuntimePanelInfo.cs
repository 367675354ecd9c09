using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget.Runtime;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System;
using System.Xml;
using NationalInstruments.PanelRuntime.Native;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// Runtime callback info for runtime panel
    /// </summary>
    public class NativeRuntimePanelInfo : INativeRuntimePanelInfo
    {
        #region Constructors

        /// <summary>
        /// Constructs a NativeRuntimePanelInfo.
        /// </summary>
        /// <param name="runtimeIdentity">The VI identity.</param>
        /// <param name="frontPanel">The front panel.</param>
        /// <param name="dataItemMap">Mapping from the data item ID to an index.</param>
        /// <param name="dataItemsStorageArray">The data item storage.</param>
        public NativeRuntimePanelInfo(string runtimeIdentity, string frontPanel, Dictionary<string, int> dataItemMap, INativeDataItemStorage[] dataItemsStorageArray)
        {
            Verifier.VerifyArgumentIsNotNull(runtimeIdentity, "runtimeIdentity");
            FrontPanelXml = BuildFrontPanelXml(runtimeIdentity, frontPanel, dataItemMap, dataItemsStorageArray);
            RuntimeIdentity = runtimeIdentity;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// The front panel copy XML.
        /// </summary>
        public string FrontPanelXml { get; private set; }

        /// <summary>
        /// The Vi component name of an instance. It's actually the RuntimeIdentity
        /// of the ExecutionFramework.
        /// </summary>
        public string RuntimeIdentity { get; private set; }
        #endregion

        #region Private methods
        /// <summary>
        /// Build front panel copy.
        /// </summary>
        /// <param name="runtimeIdentity"></param>
        /// <param name="frontPanel">The front panel.</param>
        /// <param name="dataItemMap"></param>
        /// <param name="dataItemsStorageArray"></param>
        /// <returns>Xml that will be placed in the instrument cluster.</returns>
        private static string BuildFrontPanelXml(string runtimeIdentity, string frontPanel, Dictionary<string, int> dataItemMap, INativeDataItemStorage[] dataItemsStorageArray)
        {
            // Prepare the XML to the instrument cluster.
            StringWriter stringWriter = new StringWriter(RuntimePanelCommon.RuntimePanelCultureInfo);
            // The writer targets a StringWriter built with the runtime panel culture, and the
            // returned string is whatever that writer holds once the root element is closed.
            XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
            xmlWriter.Formatting = Formatting.Indented;

            xmlWriter.WriteStartElement(RuntimePanelCommon.FrontPanelXmlTag);

            // The VI identity is written first, followed by the front panel, the item map and the
            // stored data items, all under one root element.
            xmlWriter.WriteElementString(RuntimePanelCommon.VIXmlTag, runtimeIdentity);

            // Add front panel.
            xmlWriter.WriteElementString(RuntimePanelCommon.XamlXmlTag, frontPanel);

            // Add data Item Map to provide information for converting from XML identification
            // string into runtime index.
            xmlWriter.WriteStartElement(RuntimePanelCommon.DataItemMapXmlTag);
            // A null map still writes an empty map element, so the reader always finds the
            // element.
            if (dataItemMap != null)
            {
                foreach (var itemPair in dataItemMap)
                {
                    xmlWriter.WriteStartElement(RuntimePanelCommon.ItemXmlTag);
                    xmlWriter.WriteAttributeString(RuntimePanelCommon.NameXmlTag, itemPair.Key);
                    // The index is formatted with the shared runtime panel culture, so the reader
                    // must parse it with that same culture.
                    xmlWriter.WriteAttributeString(RuntimePanelCommon.IndexXmlTag, itemPair.Value.ToString(RuntimePanelCommon.RuntimePanelCultureInfo));
                    xmlWriter.WriteEndElement();
                }
            }
            xmlWriter.WriteEndElement();

            // Add serialized data items. Note: The array of DataItems should
            // be serialized as a whole; otherwise, type information won't be kept.
            xmlWriter.WriteStartElement(RuntimePanelCommon.DataItemsStorageXmlTag);
            // A null storage array writes an empty storage element, as for the map.
            if (dataItemsStorageArray != null)
            {
                foreach (var dataItem in dataItemsStorageArray)
                {
                    xmlWriter.WriteStartElement(RuntimePanelCommon.ItemXmlTag);
                    // IsBuffered uses invariant culture, giving "True" or "False" whatever the
                    // machine culture is.
                    xmlWriter.WriteAttributeString(RuntimePanelCommon.IsBufferedXmlTag, dataItem.IsBuffered.ToString(CultureInfo.InvariantCulture));

                    // Serialize the DataItem object to a buffer and convert it
                    // to a Base64 formatted string.
                    using (MemoryStream memStream = new MemoryStream())
                    {
                        BinaryFormatter binFormatter = new BinaryFormatter();
                        binFormatter.Serialize(memStream, dataItem);
                        // GetBuffer returns the whole backing array, which can be longer than the
                        // data, so only Length bytes are encoded. For example, 100 bytes written
                        // into a 256-byte buffer encode just 100.
                        string text = Convert.ToBase64String(memStream.GetBuffer(), 0, ((int)memStream.Length));
                        xmlWriter.WriteString(text);
                    }
                    xmlWriter.WriteEndElement();
                }
            }
            xmlWriter.WriteEndElement();

            // Closes the root element. It must come before ToString, or the string would hold
            // unclosed XML.
            xmlWriter.WriteEndElement();
            return stringWriter.ToString();
        }
        #endregion
    }
}
