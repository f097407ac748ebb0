/*
 * Reads, creates and deletes the default grid-setting rows of one default user settings template,
 * selected by DefaultUserSettingsId, and can copy users' current grid layouts into them. Row work
 * goes through a GenericHandler over F2DefaultUserGridSettings, while the refetch builds its own
 * SQL command through DBHandler. None of the methods here checks the caller's privileges.
 */
using System.Transactions;
using PrivaVia;
using PrivaVia.Castle;
using static PrivaVia.Cabinet.Server.Server.F2.GridSettings;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.ErrorHandling;
using PrivaVia.Product.F2.Common.Members;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using System.Collections.Generic;
using System.Data.SqlClient;
using log4net;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.F2UserSettings;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Windows;

namespace PrivaVia.Cabinet.Server.Server.DefaultUserSettings
{
    /// <summary>
    /// A class to represent a handler for handle requests regarding default grid settings for Users
    /// </summary>
    public class F2DefaultUserGridSettingsHandler
    {
        /// <summary>
        /// Generic data access for the grid-setting rows; every method except the refetch goes
        /// through it.
        /// </summary>
        private GenericHandler<F2DefaultUserGridSettings> Handler { get; set; }
        private readonly ILog Logger;
        private EsdhUserInfo CurrentUser;

        /// <summary>
        /// Contructs a new instance of <see cref="F2DefaultUserGridSettingsHandler"/>
        /// </summary>
        public F2DefaultUserGridSettingsHandler()
        {
            Handler = new GenericHandler<F2DefaultUserGridSettings>();
            this.CurrentUser = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            Logger = LogManager.GetLogger(typeof(F2DefaultUserGridSettingsHandler));
        }

        /// <summary>
        /// Gets all the default grid settings by defaultSettingsId
        /// </summary>
        public List<F2DefaultUserGridSettings> GetDefaultGridSettings(int defaultUserSettingsId)
        {
            // The anonymous object's property has the same name as the @defaultUserSettingsId
            // placeholder in the filter.
            return Handler.Read("DefaultUserSettingsId = @defaultUserSettingsId", new { defaultUserSettingsId });
        }

        /// <summary>
        /// Creates a default grid setting
        /// </summary>
        public void CreateDefaultGridSettings(F2DefaultUserGridSettings defaultGridSettings)
        {
            Handler.Create(defaultGridSettings);
        }

        /// <summary>
        /// Delets all default grid settings by default user settings id
        /// </summary>
        public void DeleteDefaultGridSettings(int defaultUserSettingsId)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // Here the parameter is passed as a dictionary whose key includes the @ prefix,
            // spelled exactly as the placeholder in the filter below.
            parameters["@defaultUserSettingsId"] = defaultUserSettingsId;

            // Removes every grid row of the template, not a single row.
            Handler.Delete("DefaultUserSettingsId = @defaultUserSettingsId", parameters);
        }

        public void RefetchGridSettingsFromUser(int defaultSettingsId)
        {
            // Copies LayoutSettings from GridSettings into this template's grid rows where DocId,
            // GridName and AssociatedObjectId all match. The IS NULL pair is needed because NULL =
            // NULL is not true in SQL. For example, if both rows have DocId 12, GridName Cases and
            // no associated object, only that clause lets them match. Template rows without a
            // matching GridSettings row keep their old layout.
            var sql = @"
       UPDATE 
		    F2DefaultuserGridSettings 
         SET 
		      LayoutSettings = GridSettings.LayoutSettings 
         FROM 
		       GridSettings 
		     WHERE
		       F2DefaultuserGridSettings.DocId = GridSettings.DocId AND
			     F2DefaultuserGridSettings.GridName = GridSettings.GridName AND
			     (F2DefaultuserGridSettings.AssociatedObjectId = GridSettings.AssociatedObjectId OR
			      (F2DefaultuserGridSettings.AssociatedObjectId IS NULL AND GridSettings.AssociatedObjectId IS NULL)) AND
           F2DefaultuserGridSettings.DefaultUserSettingsId = @defaultSettingsId
           ";
            DBHandler dbHandler = new DBHandler();
            SqlCommand command = dbHandler.BuildCommand(sql);

            command.Parameters.AddWithValue("@defaultSettingsId", defaultSettingsId);

            dbHandler.ExecuteNonQuery(command);
        }

    }
}
