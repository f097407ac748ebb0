using System.Xml.Linq;

namespace F2ExtensionGenerator.Base.Specification
{
    /// <summary>
    /// The case-system user a submission is registered as.
    /// </summary>
    public class F2RestLogin
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public int? OrganizationPartyNo { get; set; }

        /// <summary>
        /// The Login element of the service configuration, in the form the extension definition gives it.
        /// </summary>
        public string GetXml() => new XElement("Login",
            new XAttribute("Username", Username),
            Password == null ? null : new XAttribute("Password", Password),
            OrganizationPartyNo == null ? null : new XAttribute("Organization", OrganizationPartyNo)).ToString();
    }
}
