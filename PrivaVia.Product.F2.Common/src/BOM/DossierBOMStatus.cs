namespace PrivaVia.Product.F2.Common.BOM
{
    public enum DossierBOMStatus
    {
        /// <summary>
        /// NotSent is 0, so an unset status means nothing has been sent.
        /// </summary>
        NotSent,
        Pending,
        Sent,
        SendFailed,
        Received,
        /// <summary>
        /// A reply to a BOM dossier: offered to the candidate.
        /// </summary>
        UdbudtTilKandidat
    }
}
