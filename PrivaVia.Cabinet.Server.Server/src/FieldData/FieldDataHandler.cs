/*
 * Stores and reads FieldData rows per correlation id, with key-level upserts, batch saves, a bulk
 * insert and deletes. Reads and single-row writes go through a GenericHandler built around this
 * instance. This instance is a NotificationReceiver whose Before overrides refuse changes to rows
 * whose correlation id resolves to a locked case. Create and Save look up the correlation id and
 * key pair first, so rows written here keep that pair unique. The batch Save checks lengths for
 * the whole input before writing anything.
 */
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.FieldData
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;

    using PrivaVia.Cabinet.Server.Server.NodeLock;
    using PrivaVia.Castle;
    using PrivaVia.Database;
    using PrivaVia.Database.Generic;
    using PrivaVia.ErrorHandling;
    using PrivaVia.Product.F2.Common;
    using PrivaVia.Product.F2.Common.CurrentUser;
    using PrivaVia.Utility;

    public class FieldDataHandler : NotificationReceiver
    {
        #region Static Fields

        protected static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(FieldDataHandler));

        #endregion Static Fields

        #region Public Properties

        protected EsdhUserInfo CurrentUser { get; set; }

        protected GenericHandler<FieldData> Handler { get; set; }

        protected DBHandler dbHandler { get; set; }

        protected NodeLockService NodeLockService { get; set; }

        #endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// Resolves the current user from the container at construction, so the handler keeps the
        /// user that is current when it is created.
        /// </summary>
        public FieldDataHandler() : this(ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo)
        {
        }

        public FieldDataHandler(EsdhUserInfo currentUser)
        {
            this.CurrentUser = currentUser;
            this.Handler = new GenericHandler<FieldData>(this);
            this.dbHandler = new DBHandler();
            this.NodeLockService = new NodeLockService();
        }

        #endregion Public Constructors

        #region Methods

        /// <summary>
        /// Throws through NodeLockService when the case derived from the correlation id is locked.
        /// A derived id of -1 is treated as no case and skips the check.
        /// </summary>
        private void AssertCaseNotLocked(string correlationId)
        {
            var caseId = F2Case.GetIdFromCorrelationId(correlationId);
            if (caseId != -1)
                NodeLockService.AssertNotLocked(caseId);
        }

        public override void BeforeCreate(object obj)
        {
            base.BeforeCreate(obj);
            FieldData create = (FieldData)obj;
            AssertCaseNotLocked(create.CorrelationId);
        }

        public override void BeforeUpdate(object obj, object original)
        {
            base.BeforeUpdate(obj, original);
            FieldData update = (FieldData)obj;
            FieldData origin = (FieldData)original;

            AssertCaseNotLocked(update.CorrelationId);
            // When an update moves a row to another correlation id, both the new and the old case
            // are checked, so a row can be neither moved into nor taken out of a locked case.
            if (update.CorrelationId != origin.CorrelationId)
                AssertCaseNotLocked(origin.CorrelationId);
        }

        public override void BeforeDelete(object obj)
        {
            base.BeforeDelete(obj);
            FieldData delete = (FieldData)obj;
            AssertCaseNotLocked(delete.CorrelationId);
        }

        #endregion Methods

        #region Public Methods and Operators

        public FieldData Get(long id)
        {
            return this.Handler.Get(id, false);
        }

        public List<FieldData> GetFromCorrelationId(string correlationId)
        {
            return Handler.Read(
                "correlationId = @correlationId",
                new { correlationId = correlationId });
        }

        public FieldData GetFromCorrelationId(string correlationId, string key)
        {
            // Key is bracketed because it is a reserved word in SQL Server. FirstOrDefault yields
            // null when no row has this pair.
            return Handler.Read(
                "correlationId = @correlationId AND [key] = @key",
                new { correlationId = correlationId, key = key },
                1).FirstOrDefault();
        }

        /// <summary>
        /// Creates the specified FieldData object. Does nothing if there already exist an entry with the correlation id and key
        /// </summary>
        /// <exception cref="System.ArgumentNullException">fieldData</exception>
        public long Create(FieldData fieldData)
        {
            Condition.Requires(fieldData, "fieldData").IsNotNull();
            // An existing row with the same correlation id and key is returned by Id unchanged,
            // even if fieldData carries a different Value.
            FieldData existingFieldData = GetFromCorrelationId(fieldData.CorrelationId, fieldData.Key);
            if (existingFieldData == null)
                return (long)this.Handler.Create(fieldData);

            return existingFieldData.Id;
        }

        /// <summary>
        /// Updates the field data object - with the newest data
        /// </summary>
        public void Update(FieldData fieldData)
        {
            this.Handler.Update(fieldData);
        }

        /// <summary>
        /// If the correlationId and key already exists the the entry is updated, otherwise a new one will be created
        /// </summary>
        /// <param name="fieldData"></param>
        public long Save(FieldData fieldData)
        {
            // A missing pair is passed to Create, which repeats this lookup. An existing row keeps
            // its Id and only its Value is replaced; for example, saving (c1, name, B) over a
            // stored (c1, name, A) updates that row to B and returns its Id.
            FieldData existingFieldData = GetFromCorrelationId(fieldData.CorrelationId, fieldData.Key);
            if (existingFieldData == null)
                return Create(fieldData);

            existingFieldData.SetFieldDataValue(fieldData.Value);
            Update(existingFieldData);
            return existingFieldData.Id;
        }

        /// <summary>
        ///  Saves all given field data. If replaceAllExistingData is set, all existing data for the given correlation ids is deleted first.
        /// </summary>
        /// <param name="fieldData"></param>
        public void Save(IEnumerable<FieldData> fieldData, bool replaceAllExistingData = false)
        {
            // Every row is checked before any database call, so one oversized value or key rejects
            // the whole batch with nothing written. The limits are exclusive: a 1023-character
            // value passes and 1024 throws, and keys must be under 256 characters.
            foreach (var row in fieldData)
            {
                if (row.Value != null && row.Value.Length >= 1024)
                {
                    throw new ValidationException($"Length of field data must be below 1024 characters. Is {row.Value.Length} for '{row.Key}'.");
                }

                if (row.Key.Length >= 256)
                {
                    throw new ValidationException($"Length of key for field data must be below 256 characters. Is {row.Key.Length} for '{row.Key}'");
                }
            }

            var fieldsGroupedByCorrelationId = fieldData.GroupBy(f => f.CorrelationId).Select(correlationGroup => new { CorrelationId = correlationGroup.Key, Fields = correlationGroup });
            foreach (var correlationGroup in fieldsGroupedByCorrelationId)
            {
                IEnumerable<FieldData> existingData = Enumerable.Empty<FieldData>();
                // With replaceAllExistingData the group's stored rows are deleted and existingData
                // stays empty, so each incoming field is created. Otherwise the group's current
                // rows are loaded once, up front.
                if (replaceAllExistingData)
                {
                    Delete(correlationGroup.CorrelationId);
                }
                else
                {
                    existingData = GetFromCorrelationId(correlationGroup.CorrelationId);
                }

                foreach (var field in correlationGroup.Fields)
                {
                    // existingData is not reloaded inside this loop. For a key already stored,
                    // repeated occurrences each update the same loaded row, so the last value
                    // wins. For a new key the first occurrence is created, and later ones reach
                    // Create, which finds that row and leaves its value, so the first value wins.
                    var existingField = existingData.FirstOrDefault(f => f.Key == field.Key);

                    if (existingField == null)
                    {
                        Create(field);
                    }
                    else
                    {
                        // Unchanged values are skipped, so identical rows cause no write.
                        if (existingField.Value != field.Value)
                        {
                            existingField.SetFieldDataValue(field.Value);
                            Update(existingField);
                        }
                    }
                }
            }
        }

        public void SaveBulk(System.Data.DataTable table)
        {
            // Setup parameters for procedure
            string sqlProcedure = "[FielddataBulkInsert]";
            // Sends the DataTable as the table-valued parameter @mytable, so its columns must
            // match the table type the stored procedure declares. This path calls dbHandler
            // directly and bypasses the pair lookups and length checks of the Save methods.
            using (SqlCommand cmd = dbHandler.BuildCommand(sqlProcedure))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                System.Data.SqlClient.SqlParameter tvpParam = new System.Data.SqlClient.SqlParameter("@mytable", System.Data.SqlDbType.Structured);
                tvpParam.Value = table;
                cmd.Parameters.Add(tvpParam);
                dbHandler.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Delete all records with a given correlation id
        /// </summary>
        public void Delete(string correlationId)
        {
            this.Handler.Delete("correlationId = @param1", new string[] { correlationId });
        }

        /// <summary>
        /// Delete all records with a given correlation id and key starting with given key
        /// </summary>
        public void Delete(string correlationId, string keyPrefix)
        {
            // The prefix is matched with LIKE, so the prefix addr removes both addr1 and address.
            // A % or _ inside the prefix acts as a LIKE wildcard.
            this.Handler.Delete("correlationId = @param1 and [key] like @param2 + '%'", new string[] { correlationId, keyPrefix });
        }

        #endregion Public Methods and Operators
    }
}
