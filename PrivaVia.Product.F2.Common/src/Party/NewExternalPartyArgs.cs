/*
 * Settable bag of contact, address and identity fields used as input for a new external party,
 * with no logic or validation. Every field is a string except the nullable parent organization id
 * and the ProtectedAddress flag.
 */
namespace PrivaVia.Product.F2.Common.Party
{
    public class NewExternalPartyArgs
    {
        public string Address1 { get; set; }

        public string Address2 { get; set; }

        public string City { get; set; }

        public string ContactPerson { get; set; }

        public string CountryCode { get; set; }

        public string CVRCPR { get; set; }

        public string CVR_P { get; set; }

        public string EMail { get; set; }

        public string LocalNumber { get; set; }

        public string MobilePhone { get; set; }

        public string Name { get; set; }

        public int? ParentOrganizationId { get; set; }

        public string Phone { get; set; }

        public string PostageGroup { get; set; }

        public string PostalCode { get; set; }

        public bool ProtectedAddress { get; set; }

        public string SynchronizationKey { get; set; }

        public string Telefax { get; set; }

        public string Web { get; set; }
    }
}
