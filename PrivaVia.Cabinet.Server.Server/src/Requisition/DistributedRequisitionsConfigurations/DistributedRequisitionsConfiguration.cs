/*
 * Holds the distributed requisitions configuration as an XmlSerializer model. The root element
 * carries the local authority name and local user name, a list of remote systems with host, REST
 * URL and credential fields, and an inbox set with a fallback name. Attributes map RemoteSystems
 * to a "RemoteSystems" element with "System" children and inboxes to repeated "Inbox" elements. A
 * party reference is stored as element text with an optional OrganizationNo attribute.
 * AuthorityName can be replaced on the receiver side by a debug app setting.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.Requisition.DistributedRequisitionsConfigurations {
    [XmlRoot(Namespace = "http://privavia.com/f2/distributed-requisitions/config/schema", ElementName = "Configuration")]
    public class DistributedRequisitionsConfiguration {
        /// <summary>
        /// ThreadStatic gives each thread its own flag, and the flag starts false on every new
        /// thread, so it must be set on the thread that reads AuthorityName.
        /// </summary>
        [ThreadStatic]
        public static bool IsExecutingOnReceiverSide;
        
        private string _authorityName;
        
        public string AuthorityName {
            get {
                // The debug override applies only when the setting has a value and this thread is
                // marked as the receiver side; otherwise the stored value is returned.
                if (RequisitionAppSettings.DISTRIBUTED_REQUISITION_DEBUG_RECEIVER_AUTHORITYNAME.Value != null
                    && IsExecutingOnReceiverSide) {
                        return RequisitionAppSettings.DISTRIBUTED_REQUISITION_DEBUG_RECEIVER_AUTHORITYNAME;
                    }

                return _authorityName;
            }
            set {
                _authorityName = value;
            }
        }
        
        public string LocalF2UserName { get; set; }
        
        [XmlArray("RemoteSystems"), XmlArrayItem("System")]
        public List<RemoteSystem> RemoteSystems { get; set; }

        public InboxesType Inboxes { get; set; }
    }

    public class RemoteSystem {
        public string AuthorityName { get; set; }

        public string Description { get; set; }

        public string HostName { get; set; }

        public string F2RestBaseUrl { get; set; }
        
        public string OAuth2ClientId { get; set; }

        public string OAuth2ClientSecret { get; set; }

        public string SharedSecret { get; set; }
    }

    public class InboxesType {
        [XmlElement("Inbox")]
        public List<Inbox> Inboxes { get; set; }

        [XmlAttribute]
        public string FallbackInbox { get; set; }
    }

    public class Inbox {
        public string Name { get; set; }
        public PartyReference Receiver { get; set; }
        public PartyReference Responsible { get; set; }
    }

    public class PartyReference {
        /// <summary>
        /// The party number is the element's text, so an element such as &lt;Receiver
        /// OrganizationNo="5"&gt;42&lt;/Receiver&gt; gives Party 42 and OrganizationNo 5.
        /// </summary>
        [XmlText]
        public int Party { get; set; }

        [XmlAttribute("OrganizationNo")]
        public string SerializableOrganizationNo { get; set; }

        [XmlIgnore]
        public int? OrganizationNo =>
            SerializableOrganizationNo == null
                ? (int?)null
                : int.Parse(SerializableOrganizationNo);
    }
}
