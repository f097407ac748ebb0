using PrivaVia.Product.F2.Common;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.DefaultUserSettings
{
    /// <summary>
    /// Class representing an F2UserSettingsOperation handler.
    /// </summary>
    public class F2UserDefaultSettingsOperationItemHandler
    {
        private GenericHandler<F2UserDefaultSettingsOperationItem> Handler { get; set; }
        private EsdhUserInfo CurrentUser;

        /// <summary>
        /// Constructs a new instance of <see cref="F2UserDefaultSettingsOperationItemHandler"/>.
        /// </summary>
        /// <param name="currentUser">The current user info.</param>
        public F2UserDefaultSettingsOperationItemHandler(EsdhUserInfo currentUser)
        {
            Handler = new GenericHandler<F2UserDefaultSettingsOperationItem>();
            this.CurrentUser = currentUser;
        }

        /// <summary>
        /// Creates a database op.
        /// </summary>
        public void CreateOperationItem(F2UserDefaultSettingsOperationItem item)
        {
            // No privilege check is made; callers record items after the checked change.
            Handler.Create(item);
        }
    }
}
