/*
 * Stores and reads the field rows of case templates through one generic table handler: fetching
 * the fields of one template or many, fetching a single field by id, creating a field and deleting
 * one by id.
 */
using PrivaVia.APM;
using PrivaVia.Database.Generic;
using PrivaVia.Log;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.CaseTemplates;

public class CaseTemplateDBItemHandler
{
    private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
    private ILog Logger { get; } = LogManager.GetLogger(typeof(CaseTemplateDBItemHandler));
    private GenericHandler<CaseTemplateDBItem> Handler { get; } = new ();
    
    /// <summary>
    /// Returns the fields of one template; order is not fixed here, so sort by FieldIndex where
    /// order matters.
    /// </summary>
    public List<CaseTemplateDBItem> GetItems(int caseTemplateId)
    {
        return Handler.Read("CaseTemplateId = @param1", caseTemplateId);
    }

    public List<CaseTemplateDBItem> GetItems(ICollection<int> caseTemplateIds)
    {
        using var _ = APMGlobal.ExecuteInAPMSpan();
        // Each template id is widened to long to fit ReadFromIds, which matches the list against
        // the CaseTemplateId column in one batch read.
        return Handler.ReadFromIds(caseTemplateIds.Select(id => (long)id).ToList(), "CaseTemplateId");
    }
    
    public CaseTemplateDBItem GetItem(int caseTemplateItemId)
    {
        return Handler.Get(caseTemplateItemId);
    }

    public int CreateItem(CaseTemplateDBItem caseTemplateDBItem)
    {
        // The generated key is cast down to int to match the int Id column.
        return (int)Handler.Create(caseTemplateDBItem);
    }
    
    public void DeleteItem(int id)
    {
        Handler.DeleteById(id);
    }
}
