/*
 * Result of validating an upload: a Result string drawn from three constants and a list of
 * messages. The abstract base holds those two members. Its two subclasses both serialize under the
 * UploadValidation root name and differ only in how links are carried: as Atom Link elements for
 * XML, or as a JsonLinkDict for JSON.
 */
using Ramone;
using Ramone.MediaTypes.Atom;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Documents
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public abstract class UploadValidationBase : IContextContainer
    {
        #region Const

        public const string Result_Valid = "Valid";
        public const string Result_ValidWithWarnings = "ValidWithWarnings";
        public const string Result_Invalid = "Invalid";

        #endregion Const

        public string Result { get; set; }

        [XmlArray("Messages")]
        [XmlArrayItem("Message")]
        public List<string> Messages { get; set; }

        /// <summary>
        /// Starting with an empty list lets callers add messages without a null check, and an empty
        /// set of messages still serializes as an empty Messages element.
        /// </summary>
        public UploadValidationBase()
        {
            Messages = new List<string>();
        }
    }

    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/", ElementName = "UploadValidation")]
    public class UploadValidation : UploadValidationBase
    {
        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }

        public UploadValidation()
        {
            Links = new AtomLinkList();
        }
    }

    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/", ElementName = "UploadValidation")]
    public class UploadValidation_JSON : UploadValidationBase
    {
        public JsonLinkDict Links { get; set; }

        public UploadValidation_JSON()
        {
            Links = new JsonLinkDict();
        }
    }
}
