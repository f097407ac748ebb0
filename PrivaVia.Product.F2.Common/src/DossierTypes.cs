/*
 * Dossier kinds numbered 0 to 15 without gaps and without a type converter; the send and receive
 * values for each mail channel sit next to each other.
 */
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Dossier types.
    /// </summary>
    public enum DossierTypes
    {
        DraftDossier = 0,
        ReceivedMail = 1,
        SendMail = 2,
        LockedDossier = 3,
        NotSendViaF2 = 4,
        SendOutputManager = 5,
        SendDigitalMail = 6,
        ReceivedDigitalMail = 7,
        BOM = 8,
        SendM4Mail = 9,
        ReceivedM4Mail = 10,
        SendNgDP = 11,
        ReceivedNgDP = 12,
        InlineJournal = 13,
        Requisition = 14,
        Task = 15,
    }
}
