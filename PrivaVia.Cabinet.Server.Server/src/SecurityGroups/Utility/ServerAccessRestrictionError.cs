/*
 * Pairs an access restriction error with the party or impersonation it concerns, so server code
 * can act on that entity, and converts it back to a plain base error that carries only message,
 * display title, role and on-behalf flag.
 */
using System.Collections.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DossierOperations.ErrorHandling;
using PrivaVia.StringUtility;

namespace PrivaVia.Cabinet.Server.Server.SecurityGroups.Utility
{
using Server.Impersonation;

  public class ServerAccessRestrictionError : AccessRestrictionError
  {
    public EsdhParty Party { get; set; }
    public Impersonation Impersonation { get; set; }

    public ServerAccessRestrictionError() { }

    public ServerAccessRestrictionError(EsdhParty party, string message, PartyType role) : this()
    {
      PartyDisplayTitle = party.DisplayTitle;
      Role = role;
      Message = message;
      Party = party;
    }

    /// <summary>
    /// Unlike the party constructor this one does not chain to this(); it marks the error as
    /// on-behalf-of and builds the title from both user names.
    /// </summary>
    public ServerAccessRestrictionError(Impersonation impersonation, string message, PartyType role)
    {
      PartyDisplayTitle = _("{0} on behalf of {1}", impersonation.Username, impersonation.OnBehalfOfUsername);
      Role = role;
      Message = message;
      Impersonation = impersonation;
      OnBehalfOf = true;
    }

    public ServerAccessRestrictionError(KeyValuePair<EsdhParty, string> pair, PartyType role) : this(pair.Key, pair.Value, role)
    {}

    public AccessRestrictionError ToAccessRestrictionError()
    {
      return new AccessRestrictionError()
      {
        Message = Message,
        PartyDisplayTitle = PartyDisplayTitle,
        Role = Role,
        OnBehalfOf = OnBehalfOf
      };
    }
  }
}
