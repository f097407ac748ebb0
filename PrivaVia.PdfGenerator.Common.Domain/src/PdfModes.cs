/*
 * Defines two enums whose numbers are set explicitly, so each member keeps the same integer value
 * even if members are reordered.
 */
namespace PrivaVia.PdfGenerator.Common.Domain
{
    public enum Transform
    {
        Blank = 0,
        No = 1,
        AutoPdf = 2,
        Preview = 3,
        ManualPdf = 4,
        SimpleEMailStreamed = 5,
        SimpleEMailContentAsHtml = 6,
    }

    /// <summary>
    /// DoesntExist is 0, so a status field that is never set defaults to it.
    /// </summary>
    public enum PdfStatusType
    {
        DoesntExist = 0, 
        Exist = 1,
        UnderConstruction = 2,
        UnderConstructionFailed = 3,
        UnderReConstruction = 4,
        CantCreate = 5, 
        PasswordProtected = 6,
        BadFormat = 7, 
        Deleted = 8
    }
}
