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
    }
}
