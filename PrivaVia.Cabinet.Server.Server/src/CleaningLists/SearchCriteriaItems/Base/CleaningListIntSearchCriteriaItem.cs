/*
 * Base for criteria whose stored text is an integer id. The constructor parses it once, and null,
 * non-numeric or out-of-range text leaves SearchCriteriaValue null.
 */
using PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.DBObject;

namespace PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.Base;

public abstract class CleaningListIntSearchCriteriaItem : CleaningListSearchCriteriaItemBase
{
    public int? SearchCriteriaValue { get; set; }

    public CleaningListIntSearchCriteriaItem(CleaningListSearchCriteriaItem item) : base(item)
    {
        var parseResult = int.TryParse(item.Value, out var parsedValue);
        SearchCriteriaValue = parseResult ? parsedValue : null;
    }
}
