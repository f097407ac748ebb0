/*
 * Serializable full team view: ids, title, description, sync key, active flag, member and
 * administrator lists, and an IsUserAdmin flag.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Teams;

[System.Serializable]
public class TeamDTO
{
    public int? TeamDocId { get; set; }
    public int? DocSearchId { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string SyncKey { get; set; }
    public bool IsActive { get; set; }
    public List<TeamMemberDTO> Members { get; set; }
    public List<TeamAdministratorDTO> Administrators { get; set; }
    public bool IsUserAdmin { get; set; }
}
