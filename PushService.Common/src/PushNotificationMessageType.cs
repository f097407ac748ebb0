/*
 * Push message kinds as integer codes, with Unknown at zero as the default for an unset value.
 */
namespace PushService.Common
{
    public enum PushNotificationMessageType
    {
        Unknown = 0,
        Dossier = 1,
        Chat = 2,
        System = 3,
        UpdateBadge = 4,
        Meeting = 5,
        PdfStatus = 6,
        DossierRead = 7,
        ChatSeen = 8,
        NotesUpdated = 9
    }
}
