using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PrivaVia.ErrorHandling;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common;
using log4net;
using PrivaVia.Cabinet.Server.Server.Impersonation;
using PrivaVia.Utility;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Impersonation;
using PrivaVia.Cabinet.Server.Server.Members;

namespace PrivaVia.Cabinet.Server.Server
{
  public static class SessionHandler
  {
    private static readonly ILog logger = LogManager.GetLogger(typeof(SessionHandler));
    private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

    private static readonly TimeSpan cacheLifetime = TimeSpan.FromMinutes(10);

    /// <summary>
    /// The default lifetime for a session, and the time when a session expires if the option 'extendSessionLifetimeOnAccess' isn't used.
    /// </summary>
    public static TimeSpan DefaultSessionLifetime { get; } = TimeSpan.FromDays(7);

    private class ActiveUser
    {
      public UserInfo UserInfo;
    }

    /// <summary>
    /// Keyed by session guid. Entries are not checked against ExpirationTime, so a cached session
    /// stays usable until it is removed or the whole cache is dropped in ClearCacheIfTooOld.
    /// </summary>
    private static readonly ConcurrentDictionary<Guid, ActiveUser> cache = new ConcurrentDictionary<Guid, ActiveUser>();
    private static DateTime lastCacheReset = DateTime.MinValue;

    /// <summary>
    /// Add an user to the session cache. 
    /// </summary>
    /// <param name="userinfo">The user to add.</param>
    /// <param name="sessionLifetime">The time before the session expires</param>
    /// <param name="extendSessionLifetimeOnAccess">Set to true to let all accesses to a session use the session as prolonged (if set to false, the session will always expire exactly after the given sessionLifetime)</param>
    /// <returns>
    /// A unique identifier for the cache.
    /// </returns>
    /// <remarks>
    /// If you don't want to keep a session open for too long you can pass a TimeSpan to require re-login at that time.
    /// </remarks>
    public static Guid AddUser(UserInfo userinfo, TimeSpan sessionLifetime, bool extendSessionLifetimeOnAccess)
    {
      ClearCacheIfTooOld();
      logger.DebugFormat("Adding {0} ({1}) to cache", userinfo.Login, userinfo.StaffId);
      var db = new DBHandler();
      // Times are taken from the database clock so they compare consistently with GETDATE() in the
      // expiry queries.
      var now = db.GetDatabaseTime();
      var guid = Guid.NewGuid();
      var expirationTime = now.Add(sessionLifetime);
      // 0 seconds means the UPDATE in GetUser adds nothing, so the session ends exactly at
      // expirationTime. For example, a 7-day lifetime stores 604800.
      var extensionSeconds = extendSessionLifetimeOnAccess ? sessionLifetime.TotalSeconds : 0;

      var command = db.BuildCommand(@"INSERT INTO Sessions(SessionGuid, StaffId, LastActive, OrganizationId, AuthorityId, LogOnUserStaffId, Language, ExpirationTime, ExtensionSeconds) 
                     VALUES (@SessionGuid, @StaffId, @LastActive, @OrganizationId, @AuthorityId, @LogOnUserStaffId, @Language, @ExpirationTime, @ExtensionSeconds)");

      command.Parameters.Add("@SessionGuid", SqlDbType.VarChar, 50).Value = guid.ToString();
      command.Parameters.Add("@StaffId", SqlDbType.Int).Value = userinfo.StaffId;
      command.Parameters.Add("@LastActive", SqlDbType.DateTime).Value = now;
      command.Parameters.Add("@LogOnUserStaffId", SqlDbType.Int).Value = userinfo.LogOnUserStaffId.ToDB();
      command.Parameters.Add("@OrganizationId", SqlDbType.Int).Value = userinfo.OrganizationId.ToDB();
      command.Parameters.Add("@AuthorityId", SqlDbType.Int).Value = userinfo.AuthorityId.ToDB();
      command.Parameters.Add("@Language", SqlDbType.VarChar, 10).Value = userinfo.Language.ToDB();
      command.Parameters.Add("@ExpirationTime", SqlDbType.DateTime).Value = expirationTime;
      command.Parameters.Add("@ExtensionSeconds", SqlDbType.Int).Value = extensionSeconds;

      db.ExecuteNonQuery(command);

      // The guid is set on the caller's object, which is also the instance placed in the cache, so
      // later changes to that object show in cached lookups.
      userinfo.SessionGuid = guid;
      cache[guid] = new ActiveUser { UserInfo = userinfo };
      return guid;
    }

    /// <summary>
    /// Gets a specific user from the cache.
    /// </summary>
    /// <param name="sessionguid">The session guid</param>
    /// <returns></returns>
    public static UserInfo GetUser(Guid sessionguid)
    {
      ClearCacheIfTooOld();

      ActiveUser active;

      // A cache hit skips the expiry check, the inactive-user check and the LastActive update.
      // Those run only when the session is loaded from the database.
      if (cache.TryGetValue(sessionguid, out active))
        return active.UserInfo;

      //kig om vi har den i db (husk timeout)
      logger.DebugFormat("Searching for SessionGuid {0}", sessionguid);
      var db = new DBHandler();
      var command = db.BuildCommand(@"
        SELECT StaffId, OrganizationId, AuthorityId, LogOnUserStaffId, Language, UrgentSetDateTime
          FROM Sessions WITH (UPDLOCK, HOLDLOCK) 
         WHERE SessionGuid = @SessionGuid 
           AND ExpirationTime >= GETDATE()");
      command.Parameters.Add("@SessionGuid", SqlDbType.VarChar, 50).Value = sessionguid.ToString();
      var ds = db.SqlQuery(command);

      if (ds.Tables[0].Rows.Count == 0)
      {
        logger.DebugFormat("Session {0} not found", sessionguid);
        return null;
      }

      var row = ds.Tables[0].Rows[0];
      var staffId = row.Field<int>("StaffId");
      var organizationId = row.Field<int?>("OrganizationId");
      var logOnUserStaffId = row.Field<int?>("LogOnUserStaffId");

      // Activity is checked for the person who actually logged on, falling back to StaffId when
      // nobody acts on their behalf, so deactivating the logging-on user ends every session they
      // run for others.
      if (!UserHandler.IsUserActive(logOnUserStaffId ?? staffId))
      {
        logger.Debug($"The user with StaffId '{logOnUserStaffId ?? staffId}' is inactive. The session '{sessionguid}' is therefore not valid.");
        return null;
      }

      var uinf = GetUserInfo(staffId, organizationId, logOnUserStaffId);
      uinf.AuthorityId = row.Field<int?>("AuthorityId");
      uinf.Language = row.Field<string>("Language");
      uinf.UrgentSetDateTime = row.Field<DateTime?>("UrgentSetDateTime");
      uinf.SessionGuid = sessionguid;
      cache[sessionguid] = new ActiveUser { UserInfo = uinf };

      logger.DebugFormat("Restored {0} ({1}) from db to cache", uinf.Login, uinf.StaffId);

      //opdater last active
      var now = db.GetDatabaseTime();
      // The first access after a cache miss sets ExpirationTime to ExtensionSeconds after now,
      // which AddUser stored as the whole lifetime or 0. A 7-day extending session read on day 3
      // now ends on day 10, a lifetime from this access. Sessions created without extension keep
      // their fixed end because their seconds are 0.
      command = db.BuildCommand(@"
        UPDATE Sessions WITH (UPDLOCK, HOLDLOCK) 
           SET LastActive = @LastActive,
               ExpirationTime = CASE WHEN ExtensionSeconds > 0 THEN DATEADD(second, ExtensionSeconds, @LastActive) ELSE ExpirationTime END
         WHERE SessionGuid = @SessionGuid");
      command.Parameters.Add("@SessionGuid", SqlDbType.VarChar, 50).Value = sessionguid.ToString();
      command.Parameters.Add("@LastActive", SqlDbType.DateTime).Value = now;
      db.ExecuteNonQuery(command);

      return uinf;
    }

    ///<summary>
    /// Calculate which sessions are dead.
    ///</summary>
    public static List<Guid> FindDeadSessions(IEnumerable<Guid> sessionGuids)
    {
      //remove items in memory cache
      List<Guid> sessionGuidsList = sessionGuids.Where(sg => !cache.TryGetValue(sg, out var _)).ToList();
      if (sessionGuidsList.Count == 0)
        return sessionGuidsList;

      //get the others from the db
      //find the ones that are dead
      DBHandler db = new DBHandler();

      string xml, itemsList, xmlInsert, sql;
      Database.Utility.GenerateItemListAsXml(sessionGuidsList, "sessionsList", "@itemXMLHandle", "@itemsAsXml", out xml, out itemsList, out xmlInsert);
      sql = xmlInsert + @" 
        SELECT StaffId, OrganizationId, AuthorityId, LogOnUserStaffId, Language, UrgentSetDateTime, SessionGuid 
          FROM Sessions
         WHERE SessionGuid in (" + itemsList + @")
           AND ExpirationTime >= GETDATE()";
      var cmd = db.BuildCommand(sql);
      cmd.Parameters.AddWithValue("@itemsAsXml", xml);
      DataSet ds = db.SqlQuery(cmd);
      foreach (DataRow row in ds.Tables[0].Rows)
      {
        var staffId = row.Field<int>("StaffId");
        var organizationId = row.Field<int?>("OrganizationId");
        var logOnUserStaffId = row.Field<int?>("LogOnUserStaffId");
        if (!Guid.TryParse(row.Field<string>("SessionGuid"), out var sessionGuid))
          continue;
        var userInfo = GetUserInfo(staffId, organizationId, logOnUserStaffId);
        // Activity is checked on the logging-on user, falling back to StaffId, as GetUser does.
        // Rows that fail are left in the returned list as dead.
        if (userInfo == null || !UserHandler.IsUserActive(logOnUserStaffId ?? staffId))
        {
          continue;
        }
        userInfo.SessionGuid = sessionGuid;
        userInfo.AuthorityId = row.Field<int?>("AuthorityId");
        userInfo.Language = row.Field<string>("Language");
        userInfo.UrgentSetDateTime = row.Field<DateTime?>("UrgentSetDateTime");
        cache[sessionGuid] = new ActiveUser { UserInfo = userInfo };
        // Whatever stays in the list after the loop is dead: missing, expired, unparsable or for
        // an inactive user.
        sessionGuidsList.Remove(sessionGuid);
      }
      return sessionGuidsList;
    }

    public static List<string> GetSessionsForUser(int staffId)
    {
      // Covers sessions where the staff member is either the acting user or the logged-on user
      // behind an on-behalf-of session.
      var commandText =
@"
SELECT SessionGuid FROM Sessions WHERE StaffId = @staffId
UNION
SELECT SessionGuid FROM Sessions WHERE LogOnUserStaffId = @staffId";

      var db = new DBHandler();

      var ret = db.Command(commandText).Parameter("staffId", staffId).Query(row => (string)row["SessionGuid"]).ToList();
      return ret;
    }

    /// <summary>
    /// Returns null when the staff member is unknown. If the logging-on user cannot be resolved,
    /// the LogOn fields are left as EmployeeHandler returned them rather than set from
    /// logOnUserStaffId.
    /// </summary>
    private static EsdhUserInfo GetUserInfo(int staffId, int? organizationId, int? logOnUserStaffId)
    {
      EsdhUserInfo uinf = EmployeeHandler.GetUserInfo(staffId);
      if (uinf == null)
        return null;

      uinf.OrganizationId = organizationId;
      if (logOnUserStaffId != null)
      {
        EsdhUserInfo loUinf = EmployeeHandler.GetUserInfo(logOnUserStaffId.Value);
        if (loUinf != null)
        {
          uinf.LogOnUserStaffId = logOnUserStaffId;
          uinf.LogOnUserLogin = loUinf.Login;
          uinf.LogOnUsername = loUinf.Username;
        }
      }
      return uinf;
    }


    /// <summary>
    /// Fjerner en bruger fra cachen.
    /// </summary>
    /// <param name="sessionguid">The session guid</param>
    public static void RemoveUserFromCache(Guid sessionguid)
    {
      cache.TryRemove(sessionguid, out var _);
    }

    /// <summary>
    /// Removes an user from the cache.
    /// </summary>
    /// <param name="sessionguid">The session guid</param>
    public static void RemoveUser(Guid sessionguid)
    {
      // Looks the user up only for the log message. On a cache miss this also extends the expiry
      // just before the row is deleted.
      var user = GetUser(sessionguid);
      if (user != null)
      {
        logger.DebugFormat("Removing {0} ({1}) from cache and db ({2})", user.Login, user.StaffId, sessionguid);
      }
      else
      {
        logger.Debug($"Remove user for session '{sessionguid}' (user not found - session most likely expired).");
      }
      // The cache entry is removed before the row is deleted, so a lookup in between reloads the
      // still-present row.
      RemoveUserFromCache(sessionguid);

      var db = new DBHandler();
      var command = db.BuildCommand("DELETE FROM Sessions WHERE SessionGuid = @SessionGuid");
      command.Parameters.Add("@SessionGuid", SqlDbType.VarChar, 50).Value = sessionguid.ToString();

      db.ExecuteNonQuery(command);
    }

    public static void RemoveAllSessionsForUser(int staffId)
    {
      var sessionsList = GetSessionsForUser(staffId);

      foreach (var sessionGuid in sessionsList)
      {
        RemoveUser(new Guid(sessionGuid));
      }
    }

    /// <summary>
    /// Drops the whole cache at most once per cacheLifetime (10 minutes), so each session is
    /// re-read, re-validated and extended on its next access after a reset. Uses local server time,
    /// while session expiry uses database time.
    /// </summary>
    static void ClearCacheIfTooOld()
    {
      if (DateTime.Now > lastCacheReset + cacheLifetime)
      {
        lastCacheReset = DateTime.Now;

        cache.Clear();
      }
    }

    public static Guid InitializeLoginSession(int chosenOrganizationId, EsdhUserInfo uinf, Guid sessionGuid)
    {
      if (F2GeneralServerAppSettings.IsSpecialAdvisor(uinf.Login))
        throw new AccessDeniedException("You are not authorized to log onto F2 Desktop");
      if (EsdhPartyHandler.IsUserInOrganization(uinf.StaffId, chosenOrganizationId))
      {
        uinf.OrganizationId = chosenOrganizationId;
        uinf.AuthorityId = Members.EsdhOrganization.GetParentAuthorityOrgId(chosenOrganizationId).Value;
        // The previous session is deleted before the new one is added, so the caller must switch
        // to the returned guid.
        RemoveUser(sessionGuid);
        return AddUser(uinf, DefaultSessionLifetime, true);
      }
      else
      {
        throw new AccessDeniedException();
      }
    }

    public class SwitchMembershipResult
    {
      public Guid NewSessionGuid { get; }
      public EsdhUserInfo NewUserInfo { get; }

      public SwitchMembershipResult(Guid newSessionGuid, EsdhUserInfo newUserInfo)
      {
        NewSessionGuid = newSessionGuid;
        NewUserInfo = newUserInfo;
      }
    }

    /// <summary>
    /// Creates a new session and leaves the old one in place. The logging-on user carries over from
    /// uinf so chained switches keep the original person.
    /// </summary>
    public static SwitchMembershipResult SwitchMembershipContextInSession(UserMembershipContext newMembershipContext, EsdhUserInfo uinf, Guid sessionGuid)
    {
      var user = EsdhPartyHandler.GetUserByMembershipId(newMembershipContext.MembershipId, uinf);
      if (user == null)
        throw new MissingResourceException(_("Unable to get user from membershipId"));

      var newAuthority = EsdhPartyHandler.GetOrganizationByMembershipId(newMembershipContext.MembershipId, uinf);
      if (newAuthority == null)
        throw new MissingResourceException(_("Unable to get organization from membershipId"));

      var staffId = UserHandler.GetStaffId(user.DocId.Value);

      // The permission check runs as the current user, so it asks whether they may act on behalf
      // of the target.
      using (new CurrentUserImpersonator(uinf))
      {
        var canImpersonate =
          new ImpersonationService().CanImpersonate(new CanImpersonateArgs(staffId, ImpersonationScope.SwitchToUser));

        if (!canImpersonate)
          throw new AccessDeniedException(_("You are not allowed to run on behalf of user {0}.", user.Name), localizeMsg: false, showMessageOnClient: true);
      }

      var newUserInfo = GetUserInfo(
        staffId,
        newAuthority.DocId,
        uinf.LogOnUserStaffId ?? uinf.StaffId);
      // Switching back to one's own membership yields a plain session rather than an on-behalf-of
      // session with the user acting for themselves.
      ClearLogOnInfoIfSameUser(newUserInfo);
      newUserInfo.AuthorityId = EsdhOrganization.GetParentAuthorityOrgId(newAuthority.DocId.Value).Value;
      newUserInfo.Language = uinf.Language;

      logger.InfoFormat("In this session {0} is now running on behalf of {1}", newUserInfo.LogOnUserLogin, newUserInfo.Login);

      var newSessionGuid = AddUser(newUserInfo, DefaultSessionLifetime, extendSessionLifetimeOnAccess: true);

      PrivaVia.Utility.DomainEvents.Raise(new MembershipSwithchedContextInSessionDomainEvent(uinf, newUserInfo, newSessionGuid));

      return new SwitchMembershipResult(newSessionGuid, newUserInfo);
    }

    private static void ClearLogOnInfoIfSameUser(EsdhUserInfo newUserInfo)
    {
      if (newUserInfo.LogOnUserStaffId != null && newUserInfo.StaffId == newUserInfo.LogOnUserStaffId.Value)
      {
        newUserInfo.LogOnUserStaffId = null;
        newUserInfo.LogOnUserLogin = null;
        newUserInfo.LogOnUsername = null;
      }
    }

    /// <summary>
    /// Set an urgent session.
    /// Indicates that this session has been set as urgent.
    /// An "urgent session" is a session with a highly privileged access because the situation of a crisis management where access control is to avoid.
    /// </summary>
    /// <param name="sessionGuid">Id for the session</param>
    /// <returns>True if the session ha set urgent</returns>
    public static bool SetUrgentSession(Guid sessionGuid)
    {
      var db = new DBHandler();
      var command = db.BuildCommand("UPDATE Sessions set UrgentSetDateTime=GETDATE() WHERE SessionGuid = @SessionGuid");
      command.Parameters.Add("@SessionGuid", SqlDbType.VarChar, 50).Value = sessionGuid.ToString();
      db.ExecuteNonQuery(command);
      // GetUser returns null for an expired or unknown session or an inactive user, which makes
      // the next line throw after the row is already updated. The stored time is the database's
      // GETDATE(), and the cached time is read separately.
      var userInfo = GetUser(sessionGuid);
      userInfo.UrgentSetDateTime = new DBHandler().Now;
      cache[sessionGuid] = new ActiveUser { UserInfo = userInfo };
      // Keeps the current request's user context in step with the session, so the change takes
      // effect without waiting for a reload.
      ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo.UrgentSetDateTime = userInfo.UrgentSetDateTime;

      return true;
    }

    /// <summary>
    /// UnSet an urgent session.
    /// Indicates that this session is no longer urgent.
    /// An "urgent session" is a session with a highly privileged access because the situation of a crisis management where access control is to avoid.
    /// </summary>
    /// <param name="sessionGuid">Id for the session</param>
    /// <returns>False because the session is no longer urgent</returns>
    public static bool UnSetUrgentSession(Guid sessionGuid)
    {
      var db = new DBHandler();
      var command = db.BuildCommand("UPDATE Sessions set UrgentSetDateTime=null WHERE SessionGuid = @SessionGuid");
      command.Parameters.Add("@SessionGuid", SqlDbType.VarChar, 50).Value = sessionGuid.ToString();
      db.ExecuteNonQuery(command);
      // As in SetUrgentSession, a null result from GetUser throws after the row has already been
      // cleared.
      var userInfo = GetUser(sessionGuid);
      userInfo.UrgentSetDateTime = null;
      cache[sessionGuid] = new ActiveUser { UserInfo = userInfo };
      ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo.UrgentSetDateTime = null;

      return false;
    }
  }
}
