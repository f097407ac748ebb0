/*
 * Base for cleaning-list preparation results, holding the optional mass operation id and report
 * dossier node id.
 */
namespace PrivaVia.Product.F2.Common.CleaningLists;

public abstract class CleaningListMassOperationPreparationBase
{
    public long? MassOperationId { get; set; }

    public long? ReportDossierNodeId { get; set; }
}
