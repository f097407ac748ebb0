/*
 * Common fields for every push message and event: a trigger time window, origin kind and origin
 * text, and a log dictionary seeded with the runtime type name.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PushService.Messages
{
    public class PushServiceBaseItem
    {
        public DateTime TriggerTime { get; set; }
        public DateTime? TriggerTimeEnd { get; set; }
        public PushNotificationOrigin OriginType { get; set; }
        public string Origin { get; set; }

        /// <summary>
        /// A new dictionary is built on each read, so subclasses can add keys to it; XML
        /// serialization skips it.
        /// </summary>
        [XmlIgnore]
        public virtual Dictionary<string, object> LogProperties => new Dictionary<string, object> { { "Type", GetType().Name } };
    }
}
