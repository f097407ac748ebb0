/*
 * Settable data holder for a contact's name, department, postal address, e-mail and phone number,
 * with no logic.
 */
namespace F2ExtensionGenerator.Base.Specification
{
    public class ContactInformation
    {
        public string FullName { get; set; }
        public string Department { get; set; }
        public string Address { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string EMail { get; set; }
        public string PhoneNumber { get; set; }
    }
}
