using PrivaVia.Functional;
using PrivaVia.Product.F2.Common.PartyProperties.LayoutDTOs;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.PartyProperties;

/// <summary>
/// Top-level model for the party properties view. It holds header data about the party and its
/// tabs, and WithValues fills both from one party record.
/// </summary>
public class PartyPropertiesDTO
{
    /// <summary>
    ///     Name of the party.
    /// </summary>
    public string PartyName { get; set; }
    
    /// <summary>
    ///     DocId of the party.
    /// </summary>
    public int? PartyDocId { get; set; }

    /// <summary>
    ///     Category of the party (User, Organization, AccessGroup, External).
    /// </summary>
    public PartyCategory PartyCategory { get; set; }

    /// <summary>
    /// Copied from EsdhParty.IsPrivate during WithValues.
    /// </summary>
    public bool IsPrivateParty { get; set; }

    /// <summary>
    ///     Indicates if the user can edit the party
    /// </summary>
    public bool UserCanEditParty { get; set; }

    /// <summary>
    ///     Tabs on PartyProperties
    /// </summary>
    public List<PartyPropertiesTabDTOBase> Tabs { get; set; }

    /// <summary>
    ///     Loads the party values into the tabs
    /// </summary>
    /// <param name="party">Party to load data from</param>
    public PartyPropertiesDTO WithValues(EsdhParty party)
    {
        PartyName = party.Name;
        PartyDocId = party.DocId;
        PartyCategory = party.ToPartyCategory();
        IsPrivateParty = party.IsPrivate;

        // The header fields are set before the tabs load. Each tab decides what to read, and the
        // base tab reads nothing.
        Tabs.ForEach(tab => tab.LoadValues(party));

        return this;
    }
}

/// <summary>
/// Lets WithValues be chained on a Surely wrapper. The wrapped instance is modified in place, and
/// the same wrapper is returned.
/// </summary>
public static class PartyPropertiesDTOExtensions
{
    /// <summary>
    ///     Loads the party values into the tabs
    /// </summary>
    /// <param name="dto">PartyPropertiesDTO to modify and return</param>
    /// <param name="party">Party to load data from</param>
    public static Surely<PartyPropertiesDTO> WithValues(this Surely<PartyPropertiesDTO> dto, EsdhParty party)
    {
        dto.Value.WithValues(party);
        return dto;
    }
}
