/*
 * Lists where a push item comes from; Unknown is zero and the rest count up from one.
 */
namespace PushService.Messages
{
    public enum PushNotificationOrigin
    {
        Unknown = 0,
        ApprovalProcess,
        ApprovalProcessFlag,
        Meeting,
        UserDossierLocation,
        UserDossierLocationFlag,
        PdfGeneratorEventHandler,
        Server
    }
}
