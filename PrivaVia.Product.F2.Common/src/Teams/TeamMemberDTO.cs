/*
 * Serializable pairing of an optional team id with a member party.
 */
using System;

namespace PrivaVia.Product.F2.Common.Teams;

[Serializable]
public class TeamMemberDTO
{
    public int? TeamId { get; set; }
    public EsdhParty Party { get; set; }
}
