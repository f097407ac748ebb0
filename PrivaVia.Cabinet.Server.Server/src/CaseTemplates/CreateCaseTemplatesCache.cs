/*
 * Holds lookups from identity references to parties, enum items and progress codes, which start
 * empty and are not filled here. It also holds lazily fetched parties for the current user and
 * that user's organization. The static properties resolve the user service from the container on
 * every access, so Me and MyUnit use whoever is current when Value is first read.
 */
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.EnumType;
using PrivaVia.Product.F2.Common.ProgressCodes;
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Cabinet.Server.Server.IdentityReferences;
using PrivaVia.Cabinet.Server.Server.ProgressCodes;
using ProgressCode = PrivaVia.Product.F2.Common.ProgressCodes.ProgressCode;

namespace PrivaVia.Cabinet.Server.Server.CaseTemplates;

public class CreateCaseTemplatesCache
{
    private static ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
    private static ICurrentUserInformation CurrentUserContext => CurrentUserService.Context;
    private static EsdhUserInfo CurrentUserInfo => CurrentUserContext.CurrentUserInfo;

    public Dictionary<IdentityReference, EsdhParty> IdentityReferenceToEsdhParty { get; set; } = new();
    public Dictionary<IdentityReference, EnumTypeItemInfo> IdentityReferenceToEnumTypeItemInfo { get; set; } = new();
    public Dictionary<IdentityReference, ProgressCode> IdentityReferenceToProgressCode { get; set; } = new();

    /// <summary>
    /// Picks the first party whose membership organization is the user's own, or null when none
    /// matches. A null OrganizationId makes .Value throw, and Lazy caches that exception.
    /// </summary>
    public Lazy<EsdhParty> Me = new(() =>
    {
        // Get me
        var parties = EsdhPartyHandler.GetPartiesFromRegistry(new() { CurrentUserContext.CurrentUserId}, CurrentUserInfo);
        return parties.FirstOrDefault(p => p.MembershipOrganizationId == CurrentUserInfo.OrganizationId.Value);
    });

    public Lazy<EsdhParty> MyUnit = new(() =>
    {
        // Get my unit
        return EsdhPartyHandler.GetOrganizationAsEsdhParty(CurrentUserInfo.OrganizationId.Value, CurrentUserInfo);
    });
}
