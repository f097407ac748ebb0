/*
 * Settable holder of field names: name, e-mail, FollowCaseOnline and an array of additional
 * fields.
 */
namespace F2ExtensionGenerator.Base.Specification
{
    public class ContactPropertiesInformation
    {
        public string NameField { get; set; }
        public string EMailField { get; set; }
        public string FollowCaseOnlineField { get; set; }
        public string[] AdditionalFields { get; set; }
    }
}
