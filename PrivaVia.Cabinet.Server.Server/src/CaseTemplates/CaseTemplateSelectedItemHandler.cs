/*
 * Reads, deletes and creates the reference rows selected for case template items, keyed by
 * CaseTemplateItemId. Deleting works per item and removes all of its references, while creating
 * adds one reference row per call.
 */
using PrivaVia.APM;
using PrivaVia.Database.Generic;
using PrivaVia.Log;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.CaseTemplates;

public class CaseTemplateSelectedItemHandler
{
    private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
    private ILog Logger { get; } = LogManager.GetLogger(typeof(CaseTemplateSelectedItemHandler));
    private GenericHandler<CaseTemplateSelectedItem> Handler { get; } = new ();


    public List<CaseTemplateSelectedItem> GetAllSelectedItems()
    {
        using var _ = APMGlobal.ExecuteInAPMSpan();
        return Handler.ReadAll();
    }
    
    public List<CaseTemplateSelectedItem> GetSelectedItems(int caseTemplateItemId) => Handler.Read("CaseTemplateItemId = @param1", caseTemplateItemId);

    /// <summary>
    /// A null or empty id collection returns an empty list without querying. Ids are widened to
    /// long for ReadFromIds, which matches them against the CaseTemplateItemId column rather than
    /// the primary key.
    /// </summary>
    public List<CaseTemplateSelectedItem> GetSelectedItems(ICollection<int> caseTemplateItemId)
    {
        using var _ = APMGlobal.ExecuteInAPMSpan();

        if (caseTemplateItemId == null || caseTemplateItemId.Count == 0) return new List<CaseTemplateSelectedItem>(0);
        
        return Handler.ReadFromIds(caseTemplateItemId.Select(id => (long)id).ToList(), "CaseTemplateItemId");
    }

    public List<CaseTemplateSelectedItem> GetSelectedItemsFromReference(string reference)
    {
        return Handler.Read("Reference = @param1", reference);
    }

    public void DeleteSelectedItemsForCaseTemplateItem(int caseTemplateItemId)
    {
        Handler.Delete("CaseTemplateItemId = @param1", caseTemplateItemId);
    }

    public void CreateSelectedItemForCaseTemplateItem(int caseTemplateItemId, string reference)
    {
        var item = new CaseTemplateSelectedItem{CaseTemplateItemId = caseTemplateItemId, Reference = reference};
        Handler.Create(item);
    }
}
