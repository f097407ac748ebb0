namespace Wopi.Application.Repositories
{
    using System.Xml.Serialization;

    /// <summary>
    /// The wopi-discovery document of the Office Online server: the apps of its net zone, with
    /// their actions per file extension, and the proof keys.
    /// </summary>
    [XmlRoot("wopi-discovery", Namespace = "")]
    public class WopiDiscovery
    {
        [XmlElement("net-zone")]
        public WopiDiscoveryNetzone netzone { get; set; }

        [XmlElement("proof-key")]
        public WopiDiscoveryProofkey proofkey { get; set; }
    }

    public class WopiDiscoveryNetzone
    {
        [XmlAttribute]
        public string name { get; set; }

        [XmlElement("app")]
        public WopiDiscoveryNetzoneApp[] app { get; set; }
    }

    public class WopiDiscoveryNetzoneApp
    {
        [XmlAttribute]
        public string name { get; set; }

        [XmlAttribute]
        public string favIconUrl { get; set; }

        [XmlElement("action")]
        public WopiDiscoveryNetzoneAppAction[] action { get; set; }
    }

    public class WopiDiscoveryNetzoneAppAction
    {
        [XmlAttribute]
        public string name { get; set; }

        [XmlAttribute]
        public string ext { get; set; }

        [XmlAttribute]
        public string urlsrc { get; set; }
    }
}
