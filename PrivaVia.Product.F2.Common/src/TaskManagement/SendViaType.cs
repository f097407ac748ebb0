namespace PrivaVia.Product.F2.Common.TaskManagement
{
    /// <summary>
    /// Channel for sending a document; None sends nothing.
    /// </summary>
    public enum SendViaType
    {
        None, // Don't send (Do Nothing)
        Email, // Send over Email
        DigitalMail, // Send over digital mail (OS2FormsPortal)
        OutputManager, // Send to wherever the recipient has set to receive their documents as configured in OutputManager (local mail agent)
        DigitalMailV3 // Send over digital mail (Digital Post v3)
    }
}
