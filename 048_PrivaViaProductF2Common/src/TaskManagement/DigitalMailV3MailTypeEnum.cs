namespace PrivaVia.Product.F2.Common.TaskManagement
{
    /// <summary>
    /// Explicit values start at 1, so 0 is not a valid mail type.
    /// </summary>
    public enum DigitalMailV3MailTypeEnum
    {
        CompanyMail = 1,
        AuthorityMail = 2,
    }
}
