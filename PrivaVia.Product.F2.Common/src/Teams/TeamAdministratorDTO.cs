/*
 * Serializable pairing of an optional team id with an administrator party.
 */
using System;

namespace PrivaVia.Product.F2.Common.Teams;

[Serializable]
public class TeamAdministratorDTO
{
    public int? TeamId { get; set; }
    public EsdhParty Party { get; set; }
}
