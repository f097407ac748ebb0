/*
 * Describes the web tabs for the main, case and dossier windows as XML and turns them into a
 * transfer object, where each window's list is read from its own wrapper element of WebTab
 * children and converted entry by entry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.WebTabs;

namespace PrivaVia.Cabinet.Server.Server.WebTabs
{
    /// <summary>
    /// The XML must use this namespace on its root or deserialization will not recognise the
    /// element.
    /// </summary>
    [XmlRoot("WebTabs", Namespace = "http://webtabs.example/tabs/schema/2023/09/11")]
    public class WebTabsDefinition
    {
        /// <summary>
        /// If the wrapper element is absent, the list stays empty rather than null, because the
        /// initializer runs before deserialization.
        /// </summary>
        [XmlArray("MainWindowTabs")]
        [XmlArrayItem("WebTab")]
        public List<WebTabDefinition> MainWindowTabs { get; set; } = new List<WebTabDefinition>();

        [XmlArray("CaseWindowTabs")]
        [XmlArrayItem("WebTab")]
        public List<WebTabDefinition> CaseWindowTabs { get; set; } = new List<WebTabDefinition>();

        [XmlArray("DossierWindowTabs")]
        [XmlArrayItem("WebTab")]
        public List<WebTabDefinition> DossierWindowTabs { get; set; } = new List<WebTabDefinition>();

        /// <summary>
        /// Each list is rebuilt in its original order, so the DTO never shares a list instance with
        /// this definition.
        /// </summary>
        public WebTabsDTO ToDTO()
        {
            return new WebTabsDTO()
            {
                MainWindowTabs = MainWindowTabs.Select(t => t.ToDTO()).ToList(),
                CaseWindowTabs = CaseWindowTabs.Select(t => t.ToDTO()).ToList(),
                DossierWindowTabs = DossierWindowTabs.Select(t => t.ToDTO()).ToList()
            };
        }
    }
}
