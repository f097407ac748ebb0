/*
 * Exposes the current user's info, id, selected membership and party display title as static
 * properties. Each read resolves the current-user service from the container again, so nothing is
 * kept between calls.
 */
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;

namespace PrivaVia.Cabinet.Server.Server.CurrentUser;

public static class CurrentUserContext
{
   private static ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();

   private static ICurrentUserInformation Context => CurrentUserService.Context;
   
   /// <summary>
   /// Each read looks the party up again from the user's id, selected membership and info, so every
   /// read of DisplayTitle repeats this lookup.
   /// </summary>
   private static EsdhParty UserParty => EsdhPartyHandler.GetPartyFromPartyRegistry(
      DocId,
      MembershipId,
      UserInfo);

   public static EsdhUserInfo UserInfo => Context.CurrentUserInfo;
   
   public static int DocId => Context.CurrentUserId;

   public static int? MembershipId => UserInfo.SelectedMembershipId;
   
   public static string DisplayTitle => UserParty.DisplayTitle;
}
