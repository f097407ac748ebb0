/*
 * Provides static helpers for copying and describing dossiers. One returns the set of party types
 * that are carried over when a dossier is copied. The others turn a nullable access type id into
 * its localized enum item and return that item's abbreviation or external id.
 */
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Dossier
{
  public class DossierHelper
  {
    /// <summary>
    /// Builds a new set on every call, so a caller can change the set it gets back without
    /// affecting other callers. It has 10 party types.
    /// </summary>
    public static HashSet<PartyType> GetCopyDossierPartyTypes()
    {
      return new HashSet<PartyType>
             {
               PartyType.Gruppe,
               PartyType.PartyMail,
               PartyType.PartyMailAddress,
               PartyType.PartyTdcDialog,
               PartyType.PartyTdcThread,
               PartyType.PartyPhone,
               PartyType.PrimaryParty,
               PartyType.PartyLegacyCase,
               PartyType.PartyCaseworker,
               PartyType.Egentlig
             };
    }

    #region Methods

    /// <summary>
    /// Returnerer et afskort navn til den givende adgang.
    /// </summary>
    public static string GetDossierExternalAccess(
      int? documentAccessType,
      EnumTypeItemsHandler enumTypeItemsHandler)
    {
      // A null id or an unknown item gives a null evalue here.
      EnumTypeItem? evalue = GetItemById(documentAccessType, enumTypeItemsHandler);
      // Returns an empty string rather than null when there is no item or no abbreviation, so
      // callers can use the result directly as display text.
      return evalue?.Abbreviation != null ? evalue.Abbreviation : "";
    }

    /// <summary>
    /// Returnerer det ekstern ID for sagsadgangen.
    /// </summary>
    public static string? GetDossierExternalAccessExternalId(
      int? documentAccessType,
      EnumTypeItemsHandler enumTypeItemsHandler)
    {
      EnumTypeItem? evalue = GetItemById(documentAccessType, enumTypeItemsHandler);
      // Unlike GetDossierExternalAccess, this returns null, not an empty string, when there is no
      // item or no external id.
      return evalue?.ExternalId;
    }

    private static EnumTypeItem? GetItemById(
      int? documentAccessType,
      EnumTypeItemsHandler enumTypeItemsHandler)
    {
      // A null id short-circuits to null without calling the handler.
      return documentAccessType.HasValue
               ? enumTypeItemsHandler.GetItemByIdLocalized(documentAccessType.Value)
               : null;
    }

    #endregion // Methods
  }
}
