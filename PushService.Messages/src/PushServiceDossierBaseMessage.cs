/*
 * Shared base for dossier notifications that adds dossier id, title, sender and last-update time.
 * It registers the chat and dossier subclasses with the XML serializer so they can be read through
 * this type. It also adds DossierId to the log properties.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PushService.Common;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;

namespace PushService.Messages
{
    //Abstrakt klasse, da vi ikke ønsker at kunne instanasiere den direkte
    [XmlInclude(typeof(PushServiceChatMessage))]
    [XmlInclude(typeof(PushServiceDossierMessage))]
    public abstract class PushServiceDossierBaseMessage : PushServiceBaseMessage
    {
        public long DossierId { get; set; }
        public string DossierTitle { get; set; }
        public string From { get; set; }
        public DateTime LastUpdated { get; set; }

        public override string ToString()
        {
            // For example, DossierId 42 and DocId 7 give "DossierId: 42, UserDocId: 7".
            return string.Format("DossierId: {0}, UserDocId: {1}", DossierId, DocId);
        }

        [XmlIgnore]
        public override Dictionary<string, object> LogProperties
        {
            get
            {
                var properties = base.LogProperties;
                properties["DossierId"] = DossierId;

                return properties;
            }
        }
    }
}
