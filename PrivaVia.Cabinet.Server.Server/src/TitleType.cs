namespace PrivaVia.Cabinet.Server.Server
{
    /// <summary>
    /// The kind of report that AdvancedRasteringService saves. Each member is also the name of the
    /// report's template in its template group.
    /// </summary>
    public enum TitleType
    {
        CasesDeletedAuditReport
    }
}
