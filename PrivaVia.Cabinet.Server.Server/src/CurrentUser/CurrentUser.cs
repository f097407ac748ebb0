/*
 * Controls which user server code runs as. CurrentUserService keeps the current
 * ICurrentUserInformation in a DBHandlerAsyncContext slot named "CurrentUserInformation".
 * Session.Initialize sets it from an EsdhUserInfo, and CurrentUserImpersonator swaps it for
 * another user and restores the saved one on Dispose, which the Session.Impersonate helpers wrap
 * around a delegate. DummyCurrentUserService instead always returns a fixed user with id 0 that
 * passes every privilege check and ignores assignments.
 */
using System;
using System.Threading.Tasks;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.CurrentUser
{
	/// <summary>
	/// Until disposed, every resolve of ICurrentUserService sees the impersonated user. Each
	/// instance restores the context it saw when created, so nested impersonators must be disposed
	/// in reverse order to end with the original user.
	/// </summary>
	public class CurrentUserImpersonator : IDisposable
    {
        ICurrentUserInformation OriginalUserInformation { get; }

        public ICurrentUserInformation ImpersonatingUserInformation { get; }

        public CurrentUserImpersonator(ICurrentUserInformation otherUserInformation)
        {
            var userService = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
            // Saved before the overwrite so Dispose can put it back.
            this.OriginalUserInformation = userService.Context;
            userService.Context = otherUserInformation;
            this.ImpersonatingUserInformation = otherUserInformation;
        }

        public CurrentUserImpersonator(EsdhUserInfo otherUser) : this(new ServerContextInformation(otherUser))
        {
        }

        public void Dispose()
        {
            var userService = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
            userService.Context = this.OriginalUserInformation;
        }
    }

    public class CurrentUserService : ICurrentUserService
    {
        public ICurrentUserInformation Context
        {
            get
            {
                var context = GetContext();
                // The as cast yields null when the slot holds nothing of type
                // ICurrentUserInformation.
                return context["CurrentUserInformation"] as ICurrentUserInformation;
            }
            set
            {
                var context = GetContext();
                context["CurrentUserInformation"] = value;
            }
        }
        
        private static IDBHandlerContext GetContext()
        {
            return new DBHandlerAsyncContext();
        }

        public string ServerTimeZoneId => TimeZoneInfo.Local.Id;
    }

    public class DummyCurrentUserService : ICurrentUserService
    {
        public ICurrentUserInformation Context
        {
            get { return UserService; }
            // Assignments are discarded, so Session.Initialize and impersonation have no effect
            // under this service.
            set {}
        }

        public string ServerTimeZoneId => TimeZoneInfo.Local.Id;

        private static DummyCurrentUserInformation UserService = new DummyCurrentUserInformation();
    }

    public class DummyCurrentUserInformation : ICurrentUserInformation
    {
        public EsdhUserInfo CurrentUserInfo => new EsdhUserInfo();

        public int CurrentUserId => 0;

        public int CurrentOrganizationId => 0;

        public bool HasPrivilege(PrivilegeTypeType privilegeType)
        {
            return true;
        }
    }

    public class ServerContextInformation : ICurrentUserInformation
    {
        public EsdhUserInfo CurrentUserInfo { get; private set; }

        public ServerContextInformation(EsdhUserInfo uinf)
        {
            CurrentUserInfo = uinf;
        }

        public int CurrentUserId
        {
            get
            {
                // Looked up through UserHandler on every read; nothing is cached.
                return UserHandler.GetUserId(CurrentUserInfo);
            }
        }

        public int CurrentOrganizationId
        {
            get
            {
                // Unwraps OrganizationId with .Value, so it assumes the user info carries an
                // organization id.
                return CurrentUserInfo.OrganizationId.Value;
            }
        }

        public bool HasPrivilege(PrivilegeTypeType privilegeType)
        {
            return CurrentUserInfo.HasUserPrivilege(privilegeType);
        }
    }

    public class Session
    {
        /// <summary>
        /// Initialize the current user context for the given user.
        /// </summary>
        public static void Initialize(EsdhUserInfo uinf)
        {
            var currentUserService = ObjectContainer.Instance.Resolve<ICurrentUserService>();
            currentUserService.Context = new ServerContextInformation(uinf);
        }

        /// <summary>
        /// The provided action is executed impersonated,
        /// assumes to have user priviliges of provided user
        /// </summary>
        public static void Impersonate(EsdhUserInfo uinf, Action<EsdhUserInfo> executor)
        {
            // The using block restores the previous user even if the executor throws.
            using (var impersonator = new CurrentUserImpersonator(uinf))
            {
                executor(impersonator.ImpersonatingUserInformation.CurrentUserInfo);
            }
        }

        public static void Impersonate(EsdhUserInfo uinf, Action executor)
        {
            Impersonate(uinf, (EsdhUserInfo _) => executor());
        }

        public static T Impersonate<T>(EsdhUserInfo uinf, Func<T> executor)
        {
            using (var impersonator = new CurrentUserImpersonator(uinf))
            {
                // The result is computed under the impersonated user, and Dispose restores the
                // original user before it reaches the caller.
                return executor();
            }
        }

        public static async Task ImpersonateAsync(EsdhUserInfo uinf, Func<EsdhUserInfo, Task> executor)
        {
            // The using declaration disposes only after the awaited task completes, so the
            // impersonated context stays set for the whole asynchronous operation.
            using var impersonator = new CurrentUserImpersonator(uinf);
            await executor(impersonator.ImpersonatingUserInformation.CurrentUserInfo);
        }

        public static async Task<TResult> ImpersonateAsync<TResult>(EsdhUserInfo uinf, Func<EsdhUserInfo, Task<TResult>> executor)
        {
            using var impersonator = new CurrentUserImpersonator(uinf);
            return await executor(impersonator.ImpersonatingUserInformation.CurrentUserInfo);
        }
    }
}
