using System;
using System.Collections.Generic;
using PrivaVia.Utility;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;


namespace PrivaVia.Cabinet.Server.Server {
  public static partial class EsdhPartyHandler {
    /// <summary>
    /// True when the user holds an active, currently valid team-member membership and no active job
    /// membership at the same time; in every other case the result is false.
    /// </summary>
    public static bool IsTeamOnlyMember(int docId) {
      var dbHandler = new DBHandler();

      const string sql = @"
SELECT CAST(1 AS bit)
  FROM [UserDetails]
  JOIN [Membership] ON [UserDetails].StaffId = [Membership].StaffId
  JOIN [TrustCode]  ON [Membership].trustCode = [TrustCode].trustCode
 WHERE [UserDetails].userId = @param1
   AND [TrustCode].trustCategory = 'TeamMember'
   AND [TrustCode].trustActive = 1
   AND [Membership].startDate <= GETDATE()
   AND [Membership].endDate > GETDATE()
   AND NOT EXISTS(SELECT TOP 1 1
                    FROM [Membership]
                    JOIN [TrustCode] ON [Membership].trustCode = [TrustCode].trustCode
                   WHERE [UserDetails].StaffId = [Membership].StaffId
                     AND [TrustCode].trustCategory = 'job'
                     AND [TrustCode].trustActive = 1
                     AND [Membership].startDate <= GETDATE()
                     AND [Membership].endDate > GETDATE()
                 )";

      // The id fills @param1, which the query matches against [UserDetails].userId. If no row
      // comes back the scalar is null, and that is read as false.
      bool? result = dbHandler.ExecuteScalarWithTypeCheck<bool>(sql, docId);
      return result != null && result.Value;
    }

    public class CopyDossierNodePartiesResult {
      public bool HasReceivers { get; set; }
    }
    public delegate List<EsdhParty> GetPartiesHandler(long dossierNodeId, UserInfo userInfo);
    delegate EsdhParty GetPartyHandler(long dossierNodeId, UserInfo userInfo);
    delegate EsdhPartyWithId GetPartyWithIdHandler(long dossierNodeId, UserInfo userInfo);
    enum PartyLookupType {
      Id,
      Access,
      Full
    }

    /// <summary>
    /// A party is matched by its Type. Only the Person, CC and Hidden types pass.
    /// </summary>
    internal static bool IsPersonCcOrHidden(EsdhParty p) {
      return p.Type == PartyType.Person || p.Type == PartyType.CopyTo || p.Type == PartyType.Hidden;
    }
    public enum UpdateDossierNodeAccesAction { UpdateDossierNodeAccess, UpdateDossierNodeAccessHandledByMe }
  }
}
