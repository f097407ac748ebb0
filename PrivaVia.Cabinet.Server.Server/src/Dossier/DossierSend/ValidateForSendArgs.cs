using System.Collections.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Cabinet.Server.Server.Dossier.DossierSend
{
    /// <summary>
    /// What a send service checks before the dossier is sent: the send request, the dossier, its
    /// sender and receivers, and the titles of the documents that go along.
    /// </summary>
    public class ValidateForSendArgs
    {
        public SendWithCheckArgs SendWithCheckArgs { get; set; }

        public F2Dossier Dossier { get; set; }

        public SenderAndReceivers SenderAndReceivers { get; set; }

        public List<string> AttachedDocumentTitles { get; set; }
    }
}
