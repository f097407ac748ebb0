/*
 * Team data to save: an optional document id, title, description, active flag, a sync key with its
 * save flag, and member and administrator user id lists that are null by default.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Teams;

public class SaveTeamArgs
{
    public int? TeamDocId { get; set; } = null;
    public string Title { get; set; }
    public string Description { get; set; }
    public bool IsActive { get; set; }
    public bool SyncKeyDoSave { get; set; }
    public string SyncKey { get; set; }
    public List<int> Members { get; set; } = null;
    public List<int> Administrators { get; set; } = null;
}
