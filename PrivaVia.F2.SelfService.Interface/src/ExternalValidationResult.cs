/*
 * Shapes a validation outcome as XML under a Validation root element in the self-service schema
 * namespace.
 */
namespace PrivaVia.F2.SelfService.Interface
{
    using System.Xml.Serialization;
    using System.Collections.Generic;


    [XmlRoot("Validation", Namespace = "http://privavia.com/selfservice/schema/")]
    public class ExternalValidationResult
    {
        public bool IsValid { get; set; }
        public string Code { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Each argument is written as a MessageArg element inside a MessageArgs wrapper.
        /// </summary>
        [XmlArrayItem("MessageArg")]
        public List<string> MessageArgs { get; set; }
        public bool Localize { get; set; }
    }
}
