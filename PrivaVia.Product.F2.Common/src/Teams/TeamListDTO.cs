/*
 * Serializable list of team rows plus a CanNew flag. The constructor starts Elements as an empty
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Product.F2.Common.Teams;

[Serializable]
public class TeamListDTO
{
    public List<TeamListElementDTO> Elements { get; set; }
    public bool CanNew { get; set; }

    public TeamListDTO()
    {
        Elements = new List<TeamListElementDTO>();
    }

    /// <summary>
    /// Two lists are equal only with the same count and matching elements at each position, so
    /// order matters.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj is TeamListDTO teamList)
        {
            if (Elements.Count() != teamList.Elements.Count())
                return false;

            int count = Elements.Count();

            for (int i = 0; i < count; i++)
            {
                if (Elements.ElementAt(i) != teamList.Elements.ElementAt(i))
                    return false;
            }

            return true;
        }

        return false;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}
