// Stand-in for the host framework's RuntimePanelCommon: the element names of a running VI's
// "front panel copy" XML and the culture its numbers are written in.
using System.Globalization;

namespace NationalInstruments.PanelRuntime.Native
{
    public static class RuntimePanelCommon
    {
        /// <summary>Numbers in the XML are written and read in this culture.</summary>
        public static CultureInfo RuntimePanelCultureInfo => CultureInfo.InvariantCulture;

        public const string FrontPanelXmlTag = "FrontPanel";
        public const string VIXmlTag = "VI";
        public const string XamlXmlTag = "Xaml";
        public const string DataItemMapXmlTag = "DataItemMap";
        public const string DataItemsStorageXmlTag = "DataItemsStorage";
        public const string ItemXmlTag = "Item";
        public const string NameXmlTag = "Name";
        public const string IndexXmlTag = "Index";
        public const string IsBufferedXmlTag = "IsBuffered";
    }
}
