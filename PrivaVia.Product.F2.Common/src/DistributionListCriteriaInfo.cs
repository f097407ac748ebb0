/*
 * Flattens a party into a serializable record: id, titles, e-mail, privacy, synchronization key
 * and the inclusion flags for a distribution-list criterion. The party constructor works out Type
 * from the party's flags in a fixed priority order. The four-argument constructor runs that first
 * and then applies the caller's inclusion flags.
 */
namespace PrivaVia.Product.F2.Common
{
  using System;

  /// <summary>
  /// Informasjon om en gruppe som ikke er maillist
  /// </summary>
  [Serializable]
  public class DistributionListCriteriaInfo
  {
    public int Id { get; set; }

    public string Title { get; set; }

    public string Name { get; set; }

    public string Email { get; set; }

    public bool IsPrivate { get; set; }

    public string SynchronizationKey { get; set; }

    public bool IncludeSubOrganizations { get; set; }

    public bool IncludeSubUsers { get; set; }

    public bool ExcludeSubOrganizationMailBoxes { get; set; }

    public DistributionListCriteriaInfoPartyType Type { get; set; }


    public DistributionListCriteriaInfo()
    {
    }

    /// <summary>
    /// party.DocId must hold a value, because .Value is read without a check.
    /// </summary>
    public DistributionListCriteriaInfo(EsdhParty party)
    {
      this.Id = party.DocId.Value;
      this.Title = party.DisplayTitle;
      this.Name = party.Name;
      this.Email = party.EMail;
      this.IsPrivate = party.IsPrivate;
      this.SynchronizationKey = party.SynchronizationKey;
      // Both include flags are reset to false. ExcludeSubOrganizationMailBoxes is not touched here
      // and keeps its default of false.
      this.IncludeSubOrganizations = false;
      this.IncludeSubUsers = false;

      // The order of the checks decides the type. A party that is both external and private
      // becomes External, and a distribution list wins over everything. User is the fallback when
      // no flag matches.
      if (party.IsDistributionList)
      {
        this.Type = DistributionListCriteriaInfoPartyType.DistributionList;
      }
      else if (party.IsExternal)
      {
        this.Type = DistributionListCriteriaInfoPartyType.External;
      }
      else if (party.IsPrivate)
      {
        this.Type = DistributionListCriteriaInfoPartyType.Private;
      }
      else if (party.IsOrganization)
      {
        this.Type = DistributionListCriteriaInfoPartyType.Organization;
      }
      else
      {
        this.Type = DistributionListCriteriaInfoPartyType.User;
      }
    }

    /// <summary>
    /// Runs the party constructor first, then overwrites its false defaults with the three flags
    /// passed in.
    /// </summary>
    public DistributionListCriteriaInfo(EsdhParty party, bool includeSubOrganizations, bool includeSubUsers, bool excludeSubOrganizationMailBoxes)
        : this(party)
    {
      this.IncludeSubUsers = includeSubUsers;
      this.IncludeSubOrganizations = includeSubOrganizations;
      this.ExcludeSubOrganizationMailBoxes = excludeSubOrganizationMailBoxes;
    }
  }
}
