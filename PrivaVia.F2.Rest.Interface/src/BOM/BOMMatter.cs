/*
 * Matter-level BOM send state: a status string, the last update time, a response GUID and a
 * history text.
 */
using Ramone;
using Ramone.MediaTypes.Atom;
using System;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.BOM
{
    /// <summary>
    /// Represents a BOM state.
    /// </summary>
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class BOMMatter : IContextContainer
    {
        /// <summary>
        /// Named Status values; the property stays a free string.
        /// </summary>
        public const string Status_NotSent = "NotSent";
        public const string Status_Pending = "Pending";
        public const string Status_Sent = "Sent";
        public const string Status_SendFailed = "SendFailed";
        public const string Status_Received = "Received";

        public string Status { get; set; }
        public DateTime LastUpdated { get; set; }
        /// <summary>
        /// Guid.Empty when no ResponseId element is read, since nothing initializes it.
        /// </summary>
        public Guid ResponseId { get; set; }
        public string History { get; set; }
    }
}
