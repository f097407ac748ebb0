using System;
using PrivaVia;
using PrivaVia.Utility;
using PrivaVia.Database;
using log4net;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.GDPR;
using System.Data.SqlClient;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.GDPR
{
    /// <summary>
    /// GDPRSearchLogEntry
    /// </summary>
    [Relation("GDPRSearchLogEntry")]
    public class GDPRSearchLogEntry
    {

        /// <summary>
        /// Id
        /// </summary>
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public int Id { get; set; }

        /// <summary>
        /// The gdpr search id
        /// </summary>
        public int GDPRSearchId { get; set; }

        /// <summary>
        /// The staff id for the user who performed the update
        /// </summary>
        public int StaffId { get; set; }

        /// <summary>
        /// The staff id if another user used the logon functionality to update
        /// </summary>
        public int? LogOnUserStaffId { get; set; }

        /// <summary>
        /// The date of update
        /// </summary>
        public DateTime LogTime { get; set; }
    }

    /// <summary>
    /// Handler
    /// </summary>
    public class GDPRSearchLogEntryHandler
    {
        /// <summary>
        /// Logger
        /// </summary>
        private readonly log4net.ILog Logger;

        /// <summary>
        /// Current user info 
        /// </summary>
        private EsdhUserInfo CurrentUserInfo;

        /// <summary>
        /// Generic Handler
        /// </summary>
        private GenericHandler<GDPRSearchLogEntry> Handler;

        /// <summary>
        /// Constructor
        /// </summary>
        public GDPRSearchLogEntryHandler(EsdhUserInfo uinf)
        {
            Logger = LogManager.GetLogger(GetType());
            CurrentUserInfo = uinf;
            Handler = new GenericHandler<GDPRSearchLogEntry>();
        }

        /// <summary>
        /// Save a log entry
        /// </summary>
        /// <param name="gdprSearchId"></param>
        public void SaveLogEntry(int gdprSearchId)
        {
            // Each save appends a row. GDPRSearch takes LastUpdated and both user titles from the
            // newest row by LogTime. LogOnUserStaffId is null unless another user is logged on,
            // which decides whether the "on behalf of" text is shown.
            Handler.Create(new GDPRSearchLogEntry()
            {
                GDPRSearchId = gdprSearchId,
                StaffId = CurrentUserInfo.StaffId,
                LogOnUserStaffId = CurrentUserInfo.LogOnUserStaffId,
                LogTime = DateTimeUtility.GetPrivaViaNow()
            });
        }
        /// <summary>
        /// Delete all log entries for a given search
        /// </summary>
        /// <param name="gdprSearchId"></param>
        public void DeleteLogEntries(int gdprSearchId)
        {
            // Once these rows are gone, LastUpdated and the user titles of the search read as
            // empty.
            Handler.Delete("GDPRSearchId = @param1", gdprSearchId);
        }
    }
}
