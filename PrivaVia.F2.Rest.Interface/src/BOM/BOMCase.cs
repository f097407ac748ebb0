/*
 * Case-level BOM data under the casefile namespace, implementing IContextContainer but carrying no
 * Links; NewBOMCaseArgs holds the same seven fields for creation.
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
    public class BOMCase : IContextContainer
    {
        public string Status { get; set; }
        public string Phase { get; set; }
        public string Initiative { get; set; }
        /// <summary>
        /// Only Deadline is nullable; every other field is a string.
        /// </summary>
        public DateTime? Deadline { get; set; }
        public string CaseWorkerName { get; set; }
        public string CaseWorkerEMail { get; set; }
        public string CaseWorkerPhoneNumber { get; set; }
    }
}
