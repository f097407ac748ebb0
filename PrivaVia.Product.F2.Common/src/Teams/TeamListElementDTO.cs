/*
 * Serializable summary row of a team for list display, with name lists, a size and an edit flag.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Teams;

[Serializable]
public class TeamListElementDTO
{
    public int TeamDocId { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public bool IsActive { get; set; }
    public List<string> PartialMemberNameList { get; set; }
    public List<string> AdminNameList { get; set; }
    public int Size { get; set; }
    public bool CanEdit { get; set; }

    /// <summary>
    /// Equality uses TeamDocId, Title, IsActive, Size and Description only. Rows that differ only
    /// in the name lists or in CanEdit compare equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj is TeamListElementDTO teamListElement)
        {
            return TeamDocId == teamListElement.TeamDocId
                && Title == teamListElement.Title
                && IsActive == teamListElement.IsActive
                && Size == teamListElement.Size
                && Description == teamListElement.Description;
        }

        return false;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}
