/*
 * A team record with ids, title, active flag, optional size, description, sync key and access
 * group.
 */
namespace PrivaVia.Product.F2.Common.Teams;

public class Team
{
    public int Id { get; set; }
    public int? DocSearchId { get; set; }
    public string Title { get; set; }
    public bool Active { get; set; }
    public int? Size {get; set;}
    public string Description { get; set; }
    public string SyncKey {get; set;}
    public int? AccessGroupId {get; set;}

    public Team() { }

    /// <summary>
    /// The parameter order differs from the property order: accessGroupId comes before syncKey. The
    /// parameterless constructor leaves every value at its default.
    /// </summary>
    public Team(int id, int? docSearchId, string title, bool active, int? size, string description, int? accessGroupId, string syncKey)
    {
        Id = id;
        DocSearchId = docSearchId;
        Title = title;
        Active = active;
        Size = size;
        Description = description;
        AccessGroupId = accessGroupId;
        SyncKey = syncKey;
    }
}
