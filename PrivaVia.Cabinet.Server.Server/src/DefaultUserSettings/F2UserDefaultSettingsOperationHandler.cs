using PrivaVia.Product.F2.Common;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.F2UserSettings;
using MappingAttribute = PrivaVia.Database.Generic.MappingAttribute;
using System.Data.SqlClient;
using PrivaVia.Database;

namespace PrivaVia.Cabinet.Server.Server.DefaultUserSettings
{
    /// <summary>
    /// Class representing an F2UserDefaultSettingsOperation handler.
    /// </summary>
    public class F2UserDefaultSettingsOperationHandler
    {
        private GenericHandler<F2UserDefaultSettingsOperation> Handler { get; set; }
        private EsdhUserInfo CurrentUser;

        /// <summary>
        /// Constructs a new instance of <see cref="F2UserDefaultSettingsOperationHandler"/>.
        /// </summary>
        /// <param name="currentUser">The current user info.</param>
        public F2UserDefaultSettingsOperationHandler(EsdhUserInfo currentUser)
        {
            Handler = new GenericHandler<F2UserDefaultSettingsOperation>();
            this.CurrentUser = currentUser;
        }

        /// <summary>
        /// Creates a database op
        /// </summary>
        public int CreateOperation(F2UserDefaultSettingsOperation operation)
        {
            // Returns the new operation Id so that operation items can reference it through
            // OperationId.
            return (int)Handler.Create(operation);
        }
    }
}
