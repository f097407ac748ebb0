using System.Configuration;

namespace PrivaVia.Rebus
{
    /// <summary>
    /// The configuration file's 'rebusRouting' section, read by BusDriver:
    /// &lt;rebusRouting transport="InMemory" inputQueue="server" errorQueue="error"&gt;
    /// &lt;endpoints&gt;&lt;add messages="PrivaVia.F2.BOMConnector.Messages" endpoint="bomconnector" /&gt;&lt;/endpoints&gt;
    /// &lt;/rebusRouting&gt;. 'messages' names a message type or a namespace of message types.
    /// </summary>
    public class RebusRoutingConfigurationSection : ConfigurationSection
    {
        public const string SectionName = "rebusRouting";

        /// <summary>
        /// transport defaults to InMemory and errorQueue to error; inputQueue has to be given.
        /// </summary>
        [ConfigurationProperty("transport", DefaultValue = "InMemory")]
        public string transport => (string)this["transport"];

        [ConfigurationProperty("inputQueue", IsRequired = true)]
        public string inputQueue => (string)this["inputQueue"];

        [ConfigurationProperty("errorQueue", DefaultValue = "error")]
        public string errorQueue => (string)this["errorQueue"];

        [ConfigurationProperty("endpoints")]
        public RebusEndpointElementCollection endpoints => (RebusEndpointElementCollection)this["endpoints"];
    }

    public class RebusEndpointElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement() => new RebusEndpointElement();

        /// <summary>
        /// messages is the element key, so each value may appear only once among the endpoints.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element) => ((RebusEndpointElement)element).messages;
    }

    public class RebusEndpointElement : ConfigurationElement
    {
        /// <summary>
        /// Both attributes are required; a missing one fails when the section is loaded.
        /// </summary>
        [ConfigurationProperty("messages", IsRequired = true, IsKey = true)]
        public string messages => (string)this["messages"];

        [ConfigurationProperty("endpoint", IsRequired = true)]
        public string endpoint => (string)this["endpoint"];
    }
}
