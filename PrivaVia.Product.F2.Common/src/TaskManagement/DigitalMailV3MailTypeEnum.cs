namespace PrivaVia.Product.F2.Common.TaskManagement
{
    /// <summary>
    /// Ordinary (0) is the mail type when none is given.
    /// </summary>
    public enum DigitalMailV3MailTypeEnum
    {
        Ordinary = 0,
        CompanyMail = 1,
        AuthorityMail = 2,
    }
}
