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
        Received
    }
}
