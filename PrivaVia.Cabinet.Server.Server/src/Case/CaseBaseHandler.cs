using PrivaVia.Cabinet.Server.LoggingProvider;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.EventLog;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace PrivaVia.Cabinet.Server.Server.Case
{
    /// <summary>
    /// Provides CRUD functions for case base
    /// </summary>
    public class CaseBaseHandler : NodeBaseHandler
    {
        /// <summary>
        /// Created on first use through the DBHandler property, so the handler costs nothing until
        /// a status or closing field has to be stamped.
        /// </summary>
        private DBHandler _dbHandler;
        private GenericHandler<PrivaVia.Product.F2.Common.CaseBase> Handler;
        protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        private DBHandler DBHandler
        {
            get
            {
                if (_dbHandler == null)
                    _dbHandler = new DBHandler();
                return _dbHandler;
            }
        }

        /// <summary>
        /// When true it is allowed to update the status field directly from the F2 client. Normally,
        /// when this is false any update to the status field is ignored except for updates to other
        /// non-status fields. I.e. closedByUserId and closedDate are updated whenever this is set to
        /// false and the status field is updated with the corresponding update to closedByUserId and
        /// closedDate
        /// </summary>
        public bool AllowDirectControlOfStatusFields { get; set; } = false;

        /// <summary>
        /// Creates instance of handler
        /// </summary>
        public CaseBaseHandler()
        {
            // The logging provider is looked up by the relation name that CaseBase maps to, so
            // both stay tied to the same table name.
            var loggingProviderName = GenericHandler<PrivaVia.Product.F2.Common.CaseBase>.GetRelationName(typeof(PrivaVia.Product.F2.Common.CaseBase));
            Handler = new GenericHandler<PrivaVia.Product.F2.Common.CaseBase>(this, LoggingProviderFactory.Construct(loggingProviderName, CurrentUserInfo));
        }

        /// <summary>
        /// Modifies the SQL (and params) that will be used to read a CaseBase
        /// </summary>
        public override void GetCustomReadSql(ref string joinSql, ref string whereClause, ref Dictionary<string, object> cmdParams, ref string preSelect)
        {
            base.GetCustomReadSql(ref joinSql, ref whereClause, ref cmdParams, ref preSelect);

            // Soft-deleted nodes are always filtered out, whether or not the base class or a
            // caller already supplied a where clause.
            if (String.IsNullOrEmpty(whereClause))
                whereClause = " node.deleted is null ";
            else
                whereClause += " and node.deleted is null ";
        }

        /// <summary>
        /// Updates the created information before the object is created in the database
        /// </summary>
        public override void BeforeCreate(object obj)
        {
            base.BeforeCreate(obj);
            var newEntry = (CaseBase)obj;
            newEntry.LastUpdated = DateTime.Now;
            // Sub-second precision is dropped so the stored value matches the seconds-only
            // comparison in BeforeUpdate; 10:15:42.873 becomes 10:15:42.
            newEntry.LastUpdated = new DateTime(newEntry.LastUpdated.Year, newEntry.LastUpdated.Month, newEntry.LastUpdated.Day
                            , newEntry.LastUpdated.Hour, newEntry.LastUpdated.Minute, newEntry.LastUpdated.Second);
            newEntry.LastUpdatedByUserId = CurrentUserInformation.CurrentUserId;
            newEntry.LastUpdatedByUserName = UserHandler.GetUserName(CurrentUserInfo);
            newEntry.CreatedDate = DateTime.Now;
            newEntry.CreatedByUserId = CurrentUserInformation.CurrentUserId;
            newEntry.CreatedByUserName = UserHandler.GetUserName(CurrentUserInfo);
            newEntry.LastAccessed = DateTime.Now;
            // A new case always starts open with no closing data, whatever the client sent.
            newEntry.Status = CaseBase.CaseStatus.Open;
            newEntry.ClosedDate = null;
            newEntry.ClosedByUserId = null;
        }

        /// <summary>
        /// Updates the created information before the object is updated in the database
        /// </summary>
        public override void BeforeUpdate(object obj, object original)
        {
            base.BeforeUpdate(obj, original);

            var newEntry = (CaseBase)obj;
            var origEntry = (CaseBase)original;

            // Both timestamps are cut to whole seconds before comparing, so a client copy that
            // differs only in milliseconds is not treated as stale.
            var newTime = new DateTime(newEntry.LastUpdated.Year, newEntry.LastUpdated.Month, newEntry.LastUpdated.Day,
                newEntry.LastUpdated.Hour, newEntry.LastUpdated.Minute, newEntry.LastUpdated.Second);
            var origTime = new DateTime(origEntry.LastUpdated.Year, origEntry.LastUpdated.Month, origEntry.LastUpdated.Day,
                origEntry.LastUpdated.Hour, origEntry.LastUpdated.Minute, origEntry.LastUpdated.Second);
            // A client holding an older LastUpdated than the stored row is editing a stale copy;
            // the update is refused before any field is stamped.
            if (newTime < origTime)
            {
                // The name shown is the one on the incoming entry, and a generic message is used
                // when it is blank.
                if (String.IsNullOrWhiteSpace(newEntry.LastUpdatedByUserName))
                    throw new NonCriticalServerException(_("A user has updated this case before you. You are not allowed to update this case before getting the latest version."));
                else
                    throw new NonCriticalServerException(_("{0} has updated this case before you. You are not allowed to update this case before getting the latest version.", newEntry.LastUpdatedByUserName));
            }
            // Stamped only after the stale check, since that check needs the client's own value.
            newEntry.LastUpdated = DateTime.Now;
            newEntry.LastUpdated = new DateTime(newEntry.LastUpdated.Year, newEntry.LastUpdated.Month, newEntry.LastUpdated.Day
                            , newEntry.LastUpdated.Hour, newEntry.LastUpdated.Minute, newEntry.LastUpdated.Second);

            // Compared before SyncClosedAndStatusFields runs, so a change made only through
            // ClosedDate or ClosedByUserId does not send this notification.
            if (newEntry.Status != origEntry.Status)
            {
                // Needed by client to update search result. Mapped as case so that it triggers the caseUpdated event in the client that updates the search result
                new NodeChangedHandler().Save(new NodeChanged(newEntry.NodeId, "Dossier", CurrentUserInformation.CurrentUserId, CurrentUserInfo.Username));
            }

            newEntry.LastUpdatedByUserId = CurrentUserInformation.CurrentUserId;
            newEntry.LastUpdatedByUserName = UserHandler.GetUserName(CurrentUserInfo);

            // When direct control is allowed, status and closing fields are stored exactly as the
            // client sent them, with no syncing.
            if (!AllowDirectControlOfStatusFields)
                SyncClosedAndStatusFields(newEntry, origEntry);
        }

        /// <summary>
        /// Returns all case bases in the database.
        /// </summary>
        /// <returns>All cases in the database binded to their object representations.</returns>
        public List<CaseBase> GetCaseBases()
        {
            return Handler.ReadAll();
        }


        /// <summary>
        /// Ensures that the closedDate, closedByUserId and status fields are updated to be in sync
        /// with another. This is to prevent that clients (intentionally or unintentionally) sets an
        /// illegal combination that otherwise would have to be handled in more than one place (DB
        /// query, UniqueCaseType etc.)
        /// </summary>
        private void SyncClosedAndStatusFields(CaseBase cb, CaseBase orig)
        {
            // Status wins over the closing fields: if it changed, ClosedDate and ClosedByUserId
            // are overwritten to match it, even if the client also changed them.
            if (cb.Status != orig.Status)
            {
                if (cb.Status == CaseBase.CaseStatus.Open)
                {
                    cb.ClosedByUserId = null;
                    cb.ClosedDate = null;
                }
                else
                {
                    cb.ClosedByUserId = CurrentUserInformation.CurrentUserId;
                    // Closing time comes from DBHandler.Now rather than DateTime.Now, unlike the
                    // LastUpdated stamps.
                    cb.ClosedDate = DBHandler.Now;
                }
            }
            else if (cb.ClosedDate != orig.ClosedDate)
            {
                // Clearing ClosedDate reopens the case; setting it closes the case and records the
                // current user as closer, while the client's date is kept.
                if (cb.ClosedDate == null)
                {
                    cb.Status = CaseBase.CaseStatus.Open;
                    cb.ClosedByUserId = null;
                }
                else
                {
                    cb.Status = CaseBase.CaseStatus.Closed;
                    cb.ClosedByUserId = CurrentUserInformation.CurrentUserId;
                }
            }
            else if (cb.ClosedByUserId != orig.ClosedByUserId)
            {
                // Checked only when neither status nor ClosedDate changed; any closer id set by
                // the client is kept, and the closing date is stamped now.
                if (cb.ClosedByUserId == null)
                {
                    cb.Status = CaseBase.CaseStatus.Open;
                    cb.ClosedDate = null;
                }
                else
                {
                    cb.Status = CaseBase.CaseStatus.Closed;
                    cb.ClosedDate = DBHandler.Now;
                }
            }
        }
    }
}
