/*
 * Database row for one criterion of a cleaning list. It holds the criterion type and raw text
 * value, while the database generates Id and CleaningListId is set afterwards.
 */
using PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.Base;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.DBObject;

[Relation(nameof(CleaningListSearchCriteriaItem))]
public class CleaningListSearchCriteriaItem
{
    [Mapping(Field.PrimaryKey, ColumnName = nameof(Id), PrimaryKeyAutoIncrement = true)]
    public long Id { get; protected set; }

    public long CleaningListId { get; protected set; }

    public CleaningListSearchCriteriaItemType SearchCriteriaItemType { get; protected set; }

    public string Value { get; protected set; }

    public CleaningListSearchCriteriaItem(CleaningListSearchCriteriaItemType searchCriteriaItemType, string value)
    {
        SearchCriteriaItemType = searchCriteriaItemType;
        Value = value;
    }

    /// <summary>
    /// The value constructor leaves CleaningListId at 0 until this is called with the owning list's
    /// id.
    /// </summary>
    public void UpdateForeignKey(long cleaningListId)
    {
        CleaningListId = cleaningListId;
    }

    public CleaningListSearchCriteriaItem() { }
}
