/*
 * Reads and writes extension records attached to nodes. Each record is a named set of fields plus
 * named lists whose rows are stored separately and keyed by the record id. Reads come from the
 * plain handlers and are deserialized with ExtensionSerializer. Depending on a setting, date
 * values are then relabelled as Unspecified. Writes first verify write access to the node, then
 * ask a FieldAccessValidatorBase about each changed field. They mark dates as Local, serialize the
 * content and store it through the WithXml handlers, and write change entries to LogDB. List
 * changes arrive as ordered ListAction objects and are applied by UpdateLists. Database failures
 * are turned into ValidationException or InvalidOperationException by the two error handler
 * families.
 */
using PrivaVia;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.NgDP.Sending;
using PrivaVia.F2.Scripting;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Functional;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using log4net;
using PushService.Messages;
using Rebus.Messages;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Xml.Serialization;
using static PrivaVia.Product.F2.Common.Extensions.ExtensionListUpdateArgs;
using static PrivaVia.Product.F2.Common.Extensions.ExtensionRecordSetDTO;

namespace PrivaVia.Cabinet.Server.Server.Extensions
{
    /// <summary>
    /// Each instance is bound to one user, set at construction. The record handlers use that user
    /// for access checks, and the log entries written by this class name the same user.
    /// </summary>
    public class ExtensionRecordService
    {
        /// <summary>
        /// Static and shared by every instance, and also used by the nested
        /// CLoggingFieldAccessValidator to write its debug lines.
        /// </summary>
        private static ILog Logger = LogManager.GetLogger(typeof(ExtensionRecordService));
        private ExtensionRecordHandler ExtensionRecordHandler { get; set; }
        private ExtensionRecordWithXmlHandler ExtensionRecordWithXmlHandler { get; set; }
        private ExtensionDataRowHandler ExtensionRowHandler { get; set; }
        private ExtensionDataRowWithXmlHandler ExtensionRowWithXmlHandler { get; set; }
        /// <summary>
        /// Passed to every LogDB write so that creations, updates and deletions are attributed to
        /// this user.
        /// </summary>
        private EsdhUserInfo CurrentUser { get; set; }
        /// <summary>
        /// A shared no-op validator for callers that need no field-level checks. UpdateOrReplaceRow
        /// recognises this type and then skips computing the changed-field set altogether.
        /// </summary>
        public static CEmptyFieldAccessValidator NonvalidatingFieldAccessValidator = new CEmptyFieldAccessValidator();

        /// <summary>
        /// Resolves the current user from the object container and then runs the same setup as the
        /// explicit-user constructor.
        /// </summary>
        public ExtensionRecordService() : this(ObjectContainer.PrivaViaInstance.Resolve<PrivaVia.Product.F2.Common.CurrentUser.ICurrentUserService>().Context.CurrentUserInfo)
        {

        }
        /// <summary>
        /// Only the two record handlers receive the user. The row handlers are built without it, so
        /// row access rests on the record or node checks made before rows are touched.
        /// </summary>
        public ExtensionRecordService(EsdhUserInfo uinf)
        {
            CurrentUser = uinf;
            ExtensionRecordHandler = new ExtensionRecordHandler(uinf);
            ExtensionRecordWithXmlHandler = new ExtensionRecordWithXmlHandler(uinf);
            ExtensionRowHandler = new ExtensionDataRowHandler();
            ExtensionRowWithXmlHandler = new ExtensionDataRowWithXmlHandler();
        }

        /// <summary>
        /// Returns only the names and ids of the records on a node, not their content. The node
        /// type is read first because the handler filters entries by type as well as by node and
        /// asks for a read check.
        /// </summary>
        public ExtensionRecordSetDTO GetRecordSet(long nodeId)
        {
            var nodeType = NodeHandler.ReadNodeType(nodeId);
            List<ExtensionDataRecord> extensionRecords = ExtensionRecordHandler.GetEntries((int)nodeType, nodeId, AccessHandler.AccessCheckType.Read);
            return new ExtensionRecordSetDTO
            {
                NodeType = nodeType,
                NodeId = nodeId,
                Records = extensionRecords.Select((e) => new ExtensionRecordSetItem { Name = e.Name, Id = e.Id }).ToList()
            };
        }
        /// <summary>
        /// Looks up by node and record name. With throwIfMissing false, a missing record gives null
        /// instead of an exception.
        /// </summary>
        public long? GetRecordId(long nodeId, string name, bool throwIfMissing = true)
        {
            var extensionRecord = ExtensionRecordHandler.Get(nodeId, name, AccessHandler.AccessCheckType.Read, throwIfMissing);
            return extensionRecord?.Id;
        }
        /// <summary>
        /// Loads the record by node id and name, optionally with its lists. When throwIfMissing is
        /// false and nothing is found, the null entry passes through GetFromExtensionData and null
        /// is returned.
        /// </summary>
        public ExtensionRecordDTO Get(long nodeId, string name, bool includeLists = false, bool throwIfMissing = true, bool skipCaseAccessCheck = false, bool useLock = false)
        {
            var extensionDataRecord = ExtensionRecordHandler.Get(nodeId, name, AccessHandler.AccessCheckType.Read, throwIfMissing, skipCaseAccessCheck, useLock);
            return GetFromExtensionData(extensionDataRecord, useLock, includeLists);
        }
        /// <summary>
        /// The public overload by record id always requests a read access check. Only subclasses
        /// and this class can reach the unchecked variant below.
        /// </summary>
        public ExtensionRecordDTO Get(long id, bool useLock, bool includeLists = false)
        {
            return Get(id, useLock, includeLists, true);
        }
        /// <summary>
        /// With doAccessControl false the handler is asked for NoCheck. ReplaceRecord and
        /// DeleteRecord use this after making their own write checks.
        /// </summary>
        protected ExtensionRecordDTO Get(long id, bool useLock, bool includeLists = false, bool doAccessControl = true)
        {
            var extensionDataRecord = ExtensionRecordHandler.Get(id, useLock, doAccessControl ? AccessHandler.AccessCheckType.Read : AccessHandler.AccessCheckType.NoCheck);
            return GetFromExtensionData(extensionDataRecord, useLock, includeLists);
        }
        /// <summary>
        /// Shared tail of every Get. It turns a stored entry into a DTO and returns null for a null
        /// entry. Lists are loaded only on request, using the record's registered list names, and
        /// dates are normalised last.
        /// </summary>
        private ExtensionRecordDTO GetFromExtensionData(ExtensionDataRecord data, bool useLock, bool includeLists = false)
        {
            if (data == null)
                return null;

            var record = ExtensionSerializer.Deserialize(data);
            List<ExtensionListDTO> lists = null;
            if (includeLists)
            {
                lists = GetLists(record, data.Id, useLock);
            }
            var dto = new ExtensionRecordDTO
            {
                Id = data.Id,
                NodeId = data.NodeId,
                NodeType = (NodeTypes)data.NodeType,
                Name = data.Name,
                LastUpdated = data.LastUpdated,
                Record = record,
                Lists = lists
            };
            // Runs after the lists are attached, so list rows get the same date treatment as the
            // record's own fields.
            MarkAllDateValuesUnspecified(dto);
            return dto;
        }

        /// <summary>
        /// Builds a record holding just the one field and sends it through the merge path of
        /// UpdateAll, so the other stored fields are kept. For example, setting Title on an
        /// existing record with Title and Status changes only Title. The record is created if it
        /// does not exist yet.
        /// </summary>
        public void SetField(long nodeId, string recordName, string fieldName, object value, FieldAccessValidatorBase fieldAccessValidator)
        {
            var record = new ExtensionRecord { [fieldName] = value };
            UpdateAll(nodeId, recordName, record, null, fieldAccessValidator);
        }

        /// <summary>
        /// Convenience overload that discards the created flag.
        /// </summary>
        public ExtensionRecordDTO CreateOrUpdateRecord(long nodeId, string name, ref ExtensionRecord record, FieldAccessValidatorBase fieldAccessValidator)
        {
            return CreateOrUpdateRecord(nodeId, name, ref record, fieldAccessValidator, out bool _);
        }

        /// <summary>
        /// Convenience overload that discards the created flag.
        /// </summary>
        public ExtensionRecordDTO CreateOrReplaceRecord(long nodeId, string name, ref ExtensionRecord record, FieldAccessValidatorBase fieldAccessValidator)
        {
            return CreateOrReplaceRecord(nodeId, name, ref record, fieldAccessValidator, out bool _);
        }

        /// <summary>
        /// Passing useExistingXml as true makes the builder merge the incoming fields into the
        /// stored content instead of replacing it.
        /// </summary>
        public ExtensionRecordDTO CreateOrUpdateRecord(long nodeId, string name, ref ExtensionRecord record, FieldAccessValidatorBase fieldAccessValidator, out bool created)
        {
            return CreateOrUpdateRecord(nodeId, name, ref record, out created, true, fieldAccessValidator);
        }

        /// <summary>
        /// Adds only the fields that the existing record lacks. The existing record is taken from a
        /// DTO the caller already holds instead of being re-read. With setOnlyDefaultValues set,
        /// fields already present are not touched, update logging is skipped, and on creation no
        /// field access checks are made.
        /// </summary>
        public ExtensionRecordDTO CreateOrUpdateRecordWithDefaults(
            long nodeId,
            NodeTypes nodeType,
            string name,
            ExtensionRecord recordWithDefaults,
            ExtensionRecordDTO existingRecordDTO,
            FieldAccessValidatorBase fieldAccessValidator)
        {

            // The DTO's record is serialized back into a WithXml entry so it can go through the
            // same merge code as a stored entry. Its id and LastUpdated are carried over.
            var existingDataRecord = existingRecordDTO == null ? null : new ExtensionDataRecordWithXml(
                            existingRecordDTO.Id,
                            (int)nodeType,
                            nodeId,
                            name,
                            ExtensionSerializer.Serialize(existingRecordDTO.Record),
                            existingRecordDTO.LastUpdated
                            );
            // The existing content is always used here, since merging defaults into it is the
            // purpose of this method.
            var ret = CreateOrUpdateRecord(nodeId, nodeType, name, recordWithDefaults, existingDataRecord, out bool _, true,
                setOnlyDefaultValues: true, fieldAccessValidator);

            return ret;
        }

        /// <summary>
        /// Passing useExistingXml as false hands the builder no existing content, so the incoming
        /// record is written as the full content. The stored entry is still handed to
        /// CreateOrUpdate, which targets it.
        /// </summary>
        public ExtensionRecordDTO CreateOrReplaceRecord(long nodeId, string name, ref ExtensionRecord record, FieldAccessValidatorBase fieldAccessValidator, out bool created)
        {
            return CreateOrUpdateRecord(nodeId, name, ref record, out created, false, fieldAccessValidator);
        }

        /// <summary>
        /// The existing entry is read with NoCheck because the core overload verifies write access
        /// to the node before any write. A null entry means the record will be created.
        /// </summary>
        protected ExtensionRecordDTO CreateOrUpdateRecord(long nodeId, string name, ref ExtensionRecord record, out bool created, bool useExistingXml,
            FieldAccessValidatorBase fieldAccessValidator)
        {
            var nodeType = NodeHandler.ReadNodeType(nodeId);

            var existingDataRecord = ExtensionRecordWithXmlHandler.GetEntryNullable(nodeId, name, AccessHandler.AccessCheckType.NoCheck);
            var ret = CreateOrUpdateRecord(nodeId, nodeType, name, record, existingDataRecord, out created, useExistingXml
                , setOnlyDefaultValues: false, fieldAccessValidator: fieldAccessValidator);
            return ret;
        }

        /// <summary>
        /// Core write path. It verifies node write access and builds the content, then creates or
        /// updates the entry inside a retry loop. The returned DTO combines the stored entry's id,
        /// timestamp and name with the merged record. Lists is always null.
        /// </summary>
        protected ExtensionRecordDTO CreateOrUpdateRecord(long nodeId, NodeTypes nodeType, string name, ExtensionRecord record,
            ExtensionDataRecordWithXml existingDataRecord, out bool created, bool useExistingXml, bool setOnlyDefaultValues, FieldAccessValidatorBase fieldAccessValidator)
        {
            AccessHandler.VerifySpecializedWriteAccessToNode(nodeId);
            // Kept in a local because an out parameter cannot be captured by the lambdas below. It
            // is copied to created once the retries finish.
            var internalCreated = false;
            // The merged record produced by the builder, returned from the wrapped call, replaces
            // the caller's record. That is how callers of the ref overloads see the merged
            // content.
            record = ExecuteWithExtensionErrorHandling(() =>
            {
                ExceptionRetryManager.Retry(() =>
                {
                    // The content is rebuilt on every attempt because the retry handler may have
                    // swapped in a freshly loaded existingDataRecord.
                    ExtensionRecordContent extensionDataContent = ExtensionDataBuilderForUpdate(ref record, useExistingXml ? existingDataRecord : null,
                        setOnlyDefaultValues, nodeId, nodeType, fieldAccessValidator);
                    existingDataRecord = ExtensionRecordWithXmlHandler.CreateOrUpdate(existingDataRecord, (int)nodeType, nodeId, name, extensionDataContent,
                        out internalCreated);

                }, ex =>
                {
                    // Only duplicate-key violations count as retryable. For those, the entry
                    // another writer inserted is reloaded, so the next attempt merges into it
                    // instead of inserting again.
                    if (!DBHandler.IsViolationOfAnyDuplicateConstraint(ex))
                        return false;
                    existingDataRecord = ExtensionRecordWithXmlHandler.GetEntryNullable(nodeId, name, AccessHandler.AccessCheckType.NoCheck);
                    return true;
                });

                return record;
            }, ex => ExtensionRecordErrorHandler<ExtensionRecord>(nodeType, nodeId, name, "create or update", ex));

            // Reported only after the store succeeded. A failure is rethrown by the error handler
            // and never reaches this line.
            created = internalCreated;
            return new ExtensionRecordDTO
            {
                Id = existingDataRecord.Id,
                LastUpdated = existingDataRecord.LastUpdated,
                NodeId = existingDataRecord.NodeId,
                Name = existingDataRecord.Name,
                Lists = null,
                NodeType = nodeType,
                Record = record
            };
        }
        /// <summary>
        /// When content exists, the incoming fields are merged into the stored record. For example,
        /// stored {A:1,B:2} and incoming {B:3,C:4} give {A:1,B:3,C:4}, and B is access-checked
        /// because its value differs. With setOnlyDefaultValues the result is {A:1,B:2,C:4}.
        /// Incoming lists only register their names, and their rows are not copied here. With no
        /// existing content, creation is logged and the incoming record is serialized as it is.
        /// </summary>
        protected ExtensionRecordContent ExtensionDataBuilderForUpdate(ref ExtensionRecord record,
            ExtensionDataRecordWithXml existingContent, bool setOnlyDefaultValues, long nodeId, NodeTypes nodeType, FieldAccessValidatorBase fieldAccessValidator)
        {
            ExtensionRecordContent ret;
            if (existingContent != null)
            {
                var existingRecord = ExtensionSerializer.Deserialize(existingContent);
                // Logged before the merge so the comparison still sees the stored values as the
                // old side.
                if (!setOnlyDefaultValues)
                    LogRecordOrRowUpdated(nodeId, nodeType, record, existingRecord, "");
                foreach (ExtensionField f in record.GetFields())
                {
                    // In defaults-only mode, fields the stored record already has are left
                    // untouched and not checked.
                    if (!setOnlyDefaultValues || !existingRecord.ContainsKey(f.Name))
                    {
                        if (IsChanged(f.Value, existingRecord[f.Name]))
                            fieldAccessValidator.VerifyAccess(new FieldValidationArgs(f.Name));
                        // Written back to the incoming field as well as the merged record, so both
                        // carry the Local kind.
                        f.Value = MarkDateValuesLocal(f.Value);
                        existingRecord[f.Name] = f.Value;
                    }
                }
                foreach (ExtensionList l in record.GetLists())
                {
                    // Ensure list registration
                    existingRecord.RegisterList(l.Name);
                }
                // From here the merged stored record, not the incoming one, is what gets
                // serialized and handed back through ref.
                record = existingRecord;
            }
            else
            {
                LogRecordCreated(nodeId, nodeType);
                foreach (ExtensionField f in record.GetFields())
                {
                    // In defaults-only mode, defaults on a new record need no field access.
                    if (!setOnlyDefaultValues)
                        fieldAccessValidator.VerifyAccess(new FieldValidationArgs(f.Name));
                    f.Value = MarkDateValuesLocal(f.Value);
                }
            }
            ret = ExtensionSerializer.Serialize(record);
            return ret;
        }

        /// <summary>
        /// Null-safe inequality based on the first value's Equals. Boxed values of different
        /// numeric types count as changed, so int 1 against long 1 returns true and triggers an
        /// access check.
        /// </summary>
        private bool IsChanged(object a, object b)
        {
            if (a == null && b == null)
                return false;
            if (a == null || b == null)
                return true;
            return !a.Equals(b);
        }

        /// <summary>
        /// The public overload always verifies write access to the node.
        /// </summary>
        public void ReplaceRecord(long extensionId, ExtensionRecord record, FieldAccessValidatorBase fieldAccessValidator, bool useLockOnCase = true)
        {
            ReplaceRecord(extensionId, record, true, fieldAccessValidator, useLockOnCase);
        }
        /// <summary>
        /// Writes the given record as the complete new content of the entry. Fields missing from it
        /// are dropped, and the drop is logged. The existing entry is loaded with a lock and
        /// without an access check, because write access is verified separately when
        /// doAccessControl is set.
        /// </summary>
        protected void ReplaceRecord(long extensionId, ExtensionRecord record, bool doAccessControl, FieldAccessValidatorBase fieldAccessValidator, bool useLockOnCase = true)
        {
            // Arguments are useLock true, no lists, no access control. The node id taken from this
            // entry is what the write check uses.
            ExtensionRecordDTO existingRecord = Get(extensionId, true, false, false);

            if (doAccessControl)
                AccessHandler.VerifySpecializedWriteAccessToNode(existingRecord.NodeId, useLockOnCase);

            // Field names are validated before anything is stored, so an invalid name leaves the
            // stored content unchanged.
            VerifyRecord(record, extensionId.ToString());
            ExecuteWithExtensionErrorHandling(() =>
            {
                foreach (ExtensionField f in record.GetFields())
                {
                    // Only fields whose value differs from the stored one need field access.
                    // Unchanged fields pass without a check.
                    if (IsChanged(f.Value, existingRecord.Record[f.Name]))
                        fieldAccessValidator.VerifyAccess(new FieldValidationArgs(f.Name));
                    f.Value = MarkDateValuesLocal(f.Value);
                }
                // logDeletedRows makes the log also record fields present before but absent now,
                // with a null new value.
                LogRecordOrRowUpdated(existingRecord.NodeId, existingRecord.NodeType, record, existingRecord.Record, "", logDeletedRows: true);

                var newContentAsJsonString = ExtensionSerializer.Serialize(record);
                ExtensionRecordWithXmlHandler.Update(extensionId, newContentAsJsonString, false);

                // If the new record names lists that are not yet registered, the returned actions
                // are applied. A null result skips list processing.
                var newActions = record.AddActionsForUnregisteredLists(null);
                if (newActions != null)
                {
                    // Re-read after the update so UpdateLists works against the content just
                    // stored.
                    var existing = Get(extensionId, true, false, false);
                    UpdateLists(new ExtensionListUpdateArgs { ExtensionId = extensionId, Actions = newActions }, existing, fieldAccessValidator, useLockOnCase);
                }
            }, ex => ExtensionRecordErrorHandler(existingRecord.NodeType, existingRecord.NodeId, existingRecord.Name, "replace", ex));
        }

        /// <summary>
        /// Deletes a record and all of its list rows. Every field of the record must pass field
        /// access, not only changed ones, because all of them disappear.
        /// </summary>
        public void DeleteRecord(long extensionId, FieldAccessValidatorBase fieldAccessValidator)
        {
            // Requesting the entry with the Write check type makes the handler check write access
            // before anything is removed. The entry itself is not used further.
            ExtensionDataRecord oldRecordData = ExtensionRecordHandler.Get(extensionId, true, AccessHandler.AccessCheckType.Write);
            ExtensionRecordDTO existingRecord = Get(extensionId, true, false, false);

            ExecuteWithExtensionErrorHandling(() =>
            {
                // Logged before the access checks and the deletion, while the record content is
                // still available to list the removed values.
                LogRecordDeleted(existingRecord.NodeId, existingRecord.NodeType, existingRecord.Record);
                foreach (ExtensionField f in existingRecord.Record.GetFields())
                {
                    fieldAccessValidator.VerifyAccess(new FieldValidationArgs(f.Name));
                }
                // Rows live in their own store keyed by the record id, so they are removed
                // explicitly, before the record entry itself.
                ExtensionRowWithXmlHandler.DeleteRowsForRecord(extensionId);
                ExtensionRecordHandler.Delete(extensionId, false);
            }, ex => ExtensionRecordErrorHandler(existingRecord.NodeType, existingRecord.NodeId, existingRecord.Name, "delete", ex));
        }
        /// <summary>
        /// Reads the record with the fixed name CaseInfo and returns null instead of throwing when
        /// the node has none.
        /// </summary>
        public ExtensionRecordDTO GetCaseInfo(long nodeId, bool includeLists = false, bool skipCaseAccessCheck = false, bool useLock = false)
        {
            return Get(nodeId, "CaseInfo", includeLists, throwIfMissing: false, skipCaseAccessCheck, useLock);
        }
        /// <summary>
        /// The record is loaded first because a list exists only if its name is registered on the
        /// record.
        /// </summary>
        public ExtensionListDTO GetList(long extensionId, string name, bool checkAccess, bool throwOnMissing = true, bool useLock = false)
        {
            var baseRecord = ExtensionRecordHandler.Get(extensionId, useLock, checkAccess ? AccessHandler.AccessCheckType.Read : AccessHandler.AccessCheckType.NoCheck);
            var record = ExtensionSerializer.Deserialize(baseRecord);
            return GetList(record, extensionId, name, throwOnMissing, useLock);
        }
        /// <summary>
        /// A list counts as present only when its name is registered on the record, whatever rows
        /// exist. When it is missing, the method throws MissingResourceException or, with
        /// throwOnMissing false, returns null.
        /// </summary>
        public ExtensionListDTO GetList(ExtensionRecord record, long extensionId, string name, bool throwOnMissing = true, bool useLock = false)
        {
            if (!record.GetLists().Any((l) => l.Name == name))
            {
                if (throwOnMissing)
                    throw new MissingResourceException($"No list with name '{name}' exists for record {extensionId}.");
                return null;
            }
            else
            {
                var rows = ExtensionRowHandler.GetRows(extensionId, name, useLock);
                return new ExtensionListDTO
                {
                    ExtensionId = extensionId,
                    Name = name,
                    Rows = rows.Select((row) => ExtensionSerializer.Deserialize(row)).ToList()
                };
            }
        }
        /// <summary>
        /// Loads all rows of the record in one read and groups them by list name. Every registered
        /// list appears, even with no rows, and rows whose list name is not registered are dropped.
        /// For example, registered Parties and Notes with rows in Parties and Old give Parties with
        /// its rows, Notes empty, and no Old list.
        /// </summary>
        public List<ExtensionListDTO> GetLists(ExtensionRecord record, long extensionId, bool useLock = false)
        {
            var rows = ExtensionRowHandler.GetRowsByRecordId(extensionId, useLock);

            var byName = record.GetLists().ToDictionary((l) => l.Name, (l) => new List<ExtensionDataRow>());
            foreach (var row in rows)
            {
                if (byName.ContainsKey(row.Name))
                    byName[row.Name].Add(row);
            }

            var ret = byName.Select(keyValuePair => new ExtensionListDTO
            {
                ExtensionId = extensionId,
                Name = keyValuePair.Key,
                Rows = keyValuePair.Value.Select((row) => ExtensionSerializer.Deserialize(row)).ToList()
            }).ToList();

            return ret;
        }
        /// <summary>
        /// Returns the deserialized row content. Use GetRowName when only the list name is needed.
        /// </summary>
        public ExtensionRow GetRow(Guid id, bool useLock)
        {
            var row = ExtensionRowHandler.GetRow(id, useLock);
            return ExtensionSerializer.Deserialize(row);
        }
        /// <summary>
        /// Returns the name of the list the row belongs to, taken from the stored row.
        /// </summary>
        public string GetRowName(Guid id, bool useLock)
        {
            var row = ExtensionRowHandler.GetRow(id, useLock);
            return row.Name;
        }
        /// <summary>
        /// The public overload always checks write access to the parent record.
        /// </summary>
        public IExtensionDataRow AppendRowToList(long parentId, ExtensionRecord parent, string listName, ExtensionRow row, IDictionary<string, object> defaultRecord, FieldAccessValidatorBase fieldAccessValidator)
        {
            return AppendRowToList(parentId, parent, listName, row, defaultRecord, true, fieldAccessValidator);
        }
        /// <summary>
        /// Appends one row to a named list of the parent record. If the list name is new on the
        /// parent, it is registered and the parent is rewritten first. A duplicate row id is
        /// reported as ValidationException. The stored row entry is returned.
        /// </summary>
        protected IExtensionDataRow AppendRowToList(long parentId, ExtensionRecord parent, string listName, ExtensionRow row, IDictionary<string, object> defaultRecord, bool doAccessControl, FieldAccessValidatorBase fieldAccessValidator)
        {
            Condition.Requires(parent, "parent").IsNotNull();
            Condition.Requires(listName, "listName").IsNotNull();
            Condition.Requires(row, "row").IsNotNull();

            // Asking the handler for the parent with the Write check type makes it verify write
            // access. The returned entry is not used.
            if (doAccessControl)
                ExtensionRecordHandler.Get(parentId, true, AccessHandler.AccessCheckType.Write);

            // Only fields holding a non-empty value, as judged by ValueConverter.IsEmpty, are
            // checked for add-row access.
            var fieldValidationArgs = row.GetFields().Select((f) => f.Name).Where((fn) => !ValueConverter.IsEmpty(row[fn])).Select((fn) => new FieldValidationArgs(fn)).ToList();
            fieldAccessValidator.VerifyAddRowAccess(new RowValidationArgs(row.Id, new FieldValidationArgs(listName), fieldValidationArgs));
            VerifyRecord(row, row.Id.ToString());
            // Defaults are added after the access check and the name validation, so default fields
            // need neither field access nor a valid-name check.
            row.AddMissingFields(defaultRecord);

            return ExecuteWithExtensionErrorHandling(() =>
            {
                // When the list name is new on the parent, the parent is rewritten without access
                // control so that the registration is stored before the row that needs it.
                if (parent.RegisterList(listName))
                {
                    ReplaceRecord(parentId, parent, false, fieldAccessValidator);
                }
                foreach (ExtensionField f in row.GetFields())
                {
                    f.Value = MarkDateValuesLocal(f.Value);
                }
                var rowAsJsonString = ExtensionSerializer.Serialize(row);
                // The inner catch turns a duplicate row id into a ValidationException. The outer
                // row error handler passes non-SQL exceptions through, so that message reaches the
                // caller unchanged.
                try
                {
                    return ExtensionRowWithXmlHandler.Append(parentId, listName, row.Id, rowAsJsonString);
                }
                catch (SqlException sqlEx)
                {
                    if (DBHandler.IsViolationOfAnyDuplicateConstraint(sqlEx))
                    {
                        Logger.Debug(sqlEx);
                        throw new ValidationException($"Could not append duplicate row {row.Id}.");
                    }
                    throw;
                }
            }, ex => ExtensionRowErrorHandler<ExtensionDataRowWithXml>(row.Id, row.Position, "append", ex));
        }
        /// <summary>
        /// Unpacks node type, node id and record from the DTO.
        /// </summary>
        public void UpdateLists(ExtensionListUpdateArgs args, ExtensionRecordDTO extensionRecordDTO, FieldAccessValidatorBase fieldAccessValidator, bool useLockOnCase = true)
        {
            UpdateLists(args, extensionRecordDTO.NodeType, extensionRecordDTO.NodeId, extensionRecordDTO.Record, fieldAccessValidator, useLockOnCase);
        }
        /// <summary>
        /// Applies list actions in their given order. Write access to the node is checked once up
        /// front, after which each action runs without further node checks. A null or empty action
        /// list does nothing and checks nothing.
        /// </summary>
        public void UpdateLists(ExtensionListUpdateArgs args, NodeTypes nodeType, long nodeId, ExtensionRecord extensionRecord, FieldAccessValidatorBase fieldAccessValidator, bool useLockOnCase = true)
        {
            Condition.Requires(args, "args").IsNotNull();
            Condition.Requires(extensionRecord, "extensionRecord").IsNotNull();

            if ((args.Actions != null) && (args.Actions.Count > 0))
            {
                AccessHandler.VerifySpecializedWriteAccessToNode(nodeId, useLockOnCase);
                foreach (ListAction listAction in args.Actions)
                {
                    // Appended without access control because node write access was verified
                    // above. A log entry is written for each added row.
                    if (listAction is AppendAction add)
                    {
                        AppendRowToList(args.ExtensionId, extensionRecord, add.ExtensionListName, add.Row, add.DefaultRecord, false, fieldAccessValidator);
                        LogDB.WriteExtensionRowAdded(nodeId, nodeType, add.ExtensionListName, CurrentUser);
                    }
                    else if (listAction is UpdateAction update)
                    {
                        // For update, the row must have valid field names and belong to this
                        // record. The stored row is loaded with a lock and the new fields are
                        // merged into it. The log prefix has the form ListName[Position]., so
                        // field Name of the row at position 2 of Parties is logged as
                        // Parties[2].Name.
                        VerifyRecord(update.Row, update.Row.Id.ToString());
                        VerifyRowBelongsToRecord(args.ExtensionId, update.Row.Id);
                        ExtensionDataRow oldRowData = ExtensionRowHandler.GetRow(update.Row.Id, true);
                        ExtensionRow oldRow = ExtensionSerializer.Deserialize(oldRowData);
                        UpdateRow(oldRow, update.Row, fieldAccessValidator);
                        LogRecordOrRowUpdated(nodeId, nodeType, update.Row, oldRow, prefix: $"{oldRowData.Name}[{oldRowData.Position}].");
                    }
                    else if (listAction is ReplaceAction replace)
                    {
                        // Same checks as update, but the stored row is replaced rather than
                        // merged, and the action's default values are applied first.
                        VerifyRecord(replace.Row, replace.Row.Id.ToString());
                        VerifyRowBelongsToRecord(args.ExtensionId, replace.Row.Id);
                        ExtensionDataRow oldRowData = ExtensionRowHandler.GetRow(replace.Row.Id, true);
                        ExtensionRow oldRow = ExtensionSerializer.Deserialize(oldRowData);
                        ReplaceRow(oldRow, replace.Row, replace.DefaultRecord, fieldAccessValidator);
                        LogRecordOrRowUpdated(nodeId, nodeType, replace.Row, oldRow, prefix: $"{oldRowData.Name}[{oldRowData.Position}].");
                    }
                    else if (listAction is DeleteAction delete)
                    {
                        // Read with a lock and allowed to be missing. The membership check runs
                        // only when the row was found.
                        ExtensionDataRow oldRowData = ExtensionRowHandler.GetRowNullable(delete.Id, true);
                        if (oldRowData != null)
                            VerifyRowBelongsToRecord(args.ExtensionId, delete.Id);
                        // Delete access is checked against the list name and every field name of
                        // the stored row.
                        fieldAccessValidator.VerifyDeleteRowAccess(new RowValidationArgs(oldRowData.Id, new FieldValidationArgs(oldRowData.Name),
                            ExtensionSerializer.Deserialize(oldRowData).GetFields().Select((rf) => new FieldValidationArgs(rf.Name)).ToList()));
                        ExecuteWithExtensionErrorHandling(() =>
                        {
                            ExtensionRowWithXmlHandler.Delete(delete.Id);
                            if (oldRowData != null)
                                LogDB.WriteExtensionRowDeleted(nodeId, nodeType, oldRowData.Name, oldRowData.Position, CurrentUser);
                        }, (ex) => ExtensionRowErrorHandler(oldRowData.Id, oldRowData.Position, "delete", ex));
                    }
                    else if (listAction is DeleteListAction deleteList)
                    {
                        fieldAccessValidator.VerifyAccess(new FieldValidationArgs(deleteList.ExtensionListName));
                        ExecuteWithExtensionErrorHandling(() =>
                        {
                            // Logged only when at least one row was removed. The list name stays
                            // registered on the record, since only rows are deleted.
                            if (ExtensionRowWithXmlHandler.DeleteRowsForList(args.ExtensionId, deleteList.ExtensionListName) > 0)
                                LogDB.WriteExtensionListDeleted(nodeId, nodeType, deleteList.ExtensionListName, CurrentUser);
                        }, (ex) => ExtensionRowErrorHandler(null, null, "delete list", ex));
                    }
                }
            }
        }

        /// <summary>
        /// Loads every row of the record with a lock and scans them for the id. This stops an
        /// update or replace from reaching a row of another record through its id alone.
        /// </summary>
        private void VerifyRowBelongsToRecord(long extensionId, Guid rowId)
        {
            if (!ExtensionRowHandler.GetRowsByRecordId(extensionId, true).Any((r) => r.Id == rowId))
                throw new MissingResourceException($"No row with id '{rowId}' exists for record {extensionId}.");
        }
        private void UpdateRow(ExtensionRow oldRow, ExtensionRow newRow, FieldAccessValidatorBase fieldAccessValidator)
        {
            UpdateOrReplaceRow(oldRow, newRow, false, null, fieldAccessValidator);
        }
        private void ReplaceRow(ExtensionRow oldRow, ExtensionRow newRow, IDictionary<string, object> defaultRecord, FieldAccessValidatorBase fieldAccessValidator)
        {
            UpdateOrReplaceRow(oldRow, newRow, true, defaultRecord, fieldAccessValidator);
        }
        /// <summary>
        /// Validation is skipped for the no-op validator and for rows that compare equal. Otherwise
        /// the checked set is every field name that is missing on one side or differs. For old
        /// {A:1,B:2} and new {B:3,C:4} that is A, B and C. Update drops A, because update keeps A.
        /// </summary>
        private void UpdateOrReplaceRow(ExtensionRow oldRow, ExtensionRow newRow, bool doReplace, IDictionary<string, object> defaultRecord, FieldAccessValidatorBase fieldAccessValidator)
        {
            if (!(fieldAccessValidator is CEmptyFieldAccessValidator) && !oldRow.Equals(newRow))
            {
                // If changed, check for access rights on new or updated fields
                var fieldValidationArgs = newRow.GetFields().Select((f) => f.Name).Union(
                        oldRow.GetFields().Select((f) => f.Name))
                    .Where((fn) => !oldRow.ContainsKey(fn) || !newRow.ContainsKey(fn) || !Equals(oldRow[fn], newRow[fn]))
                    .Select((fn) => new FieldValidationArgs(fn)).ToList();
                // An update keeps fields that the new row omits, so only fields the new row
                // carries need access.
                if (!doReplace) // Update
                    fieldValidationArgs = fieldValidationArgs.Where((fva) => newRow.ContainsKey(fva.FieldName)).ToList();
                fieldAccessValidator.VerifyRowAccess(new RowValidationArgs(newRow.Id, new FieldValidationArgs(oldRow.Name), fieldValidationArgs));
            }
            ExtensionRow row = doReplace ? oldRow.ShallowCopy() : oldRow.FullCopy();
            ExecuteWithExtensionErrorHandling(() =>
            {
                // Defaults are written before the new row's fields, so any value the new row
                // supplies wins over a default.
                if (doReplace && defaultRecord != null)
                {
                    foreach (var defP in defaultRecord)
                    {
                        // Replace rows default values with new default values
                        row[defP.Key] = MarkDateValuesLocal(defP.Value);
                    }
                }
                foreach (ExtensionField f in newRow.GetFields())
                {
                    f.Value = MarkDateValuesLocal(f.Value);
                    row[f.Name] = f.Value;
                }
                var rowAsJsonString = ExtensionSerializer.Serialize(row);
                ExtensionRowWithXmlHandler.Update(row.Id, rowAsJsonString);
            }, ex => ExtensionRowErrorHandler(oldRow.Id, oldRow.Position, doReplace ? "replace" : "update", ex));
        }
        /// <summary>
        /// Convenience overload that locks the case and discards the created flag.
        /// </summary>
        public void UpdateAll(long nodeId, string name, ExtensionRecord record, List<ListAction> actions, FieldAccessValidatorBase fieldAccessValidator)
        {
            UpdateAll(nodeId, name, record, actions, fieldAccessValidator, true, out var _);
        }
        /// <summary>
        /// Merges the record into the stored one, creating it if needed, then applies the given
        /// list actions plus any generated for lists on the merged record. All actions target the
        /// resulting record id.
        /// </summary>
        public void UpdateAll(long nodeId, string name, ExtensionRecord record, List<ListAction> actions, FieldAccessValidatorBase fieldAccessValidator, bool useLockOnCase, out bool created)
        {
            ExtensionRecordDTO extensionRecordDTO = CreateOrUpdateRecord(nodeId, name, ref record, fieldAccessValidator, out created);
            actions = record.AddActionsForUnregisteredLists(actions); // For lists that were added not via API (dynamically)
            if (actions != null)
            {
                UpdateLists(new ExtensionListUpdateArgs { ExtensionId = extensionRecordDTO.Id, Actions = actions }, extensionRecordDTO, fieldAccessValidator, useLockOnCase);
            }
        }
        /// <summary>
        /// Rejects null fields and field names that fail IdentifierValidation with 255 as the
        /// limit. A record whose field collection is null passes.
        /// </summary>
        protected void VerifyRecord(ExtensionRecord record, string recordName)
        {
            var fields = record.GetFields();
            if (fields == null)
                return;
            foreach (var field in fields)
            {
                if (field == null)
                    throw new ValidationException("Empty field in record '" + recordName + "'.");
                if (!IdentifierValidation.IdentifierIsValid(field.Name, 255))
                    throw new ValidationException($"Invalid field name '{field.Name}' in record '{recordName}'.");
            }
        }
        /// <summary>
        /// Converts DateTime values to local time. This ensures we are consistent with our method of storing what timezone the
        /// datetime was saved in.
        /// </summary>
        private object MarkDateValuesLocal(object value)
        {
            // Only Unspecified DateTime values are relabelled, and only when the setting is on.
            // The clock value stays as it is, so 10:00 Unspecified becomes 10:00 Local, while Utc
            // and Local values pass unchanged.
            if ((bool)ExtensionsAppSettings.StoreTimezoneOffsetWithDates && value is DateTime value2 && value2.Kind == DateTimeKind.Unspecified)
            {
                return DateTime.SpecifyKind(value2, DateTimeKind.Local);
            }
            return value;
        }
        /// <summary>
        /// Converts DateTime values to Unspecified time. This ensures we expect what dates have already been converted to correct local time.
        /// This should also be set to false whenever TimeZone module is no longer used.
        /// </summary>
        private object MarkDateValuesUnspecified(object value)
        {
            // The reverse of MarkDateValuesLocal. Any Utc or Local DateTime keeps its clock value
            // but becomes Unspecified while the setting is on.
            if ((bool)ExtensionsAppSettings.RemoveTimezoneOffsetWhenLoadingDates && value is DateTime value2 && value2.Kind != DateTimeKind.Unspecified)
            {
                return DateTime.SpecifyKind(value2, DateTimeKind.Unspecified);
            }
            return value;
        }
        /// <summary>
        /// Changes the DTO in place: every record field and every field of every row in each
        /// attached list. It does nothing when the setting is off.
        /// </summary>
        private void MarkAllDateValuesUnspecified(ExtensionRecordDTO extensionRecordDTO)
        {
            if (!(bool)ExtensionsAppSettings.RemoveTimezoneOffsetWhenLoadingDates)
                return;
            if (extensionRecordDTO?.Record?.GetFields() != null)
                foreach (var field in extensionRecordDTO.Record.GetFields())
                {
                    field.Value = MarkDateValuesUnspecified(field.Value);
                }
            if (extensionRecordDTO?.Lists != null)
                foreach (var list in extensionRecordDTO.Lists)
                    foreach (var row in list.Rows)
                        foreach (var field in row.GetFields())
                        {
                            field.Value = MarkDateValuesUnspecified(field.Value);
                        }
        }

        /// <summary>
        /// Compares values as strings, so int 1 and long 1 count as equal here, unlike in
        /// IsChanged. The log header entry is created only on the first difference. Details are
        /// written only for dossier and case nodes. For old {A:1,B:2} and new {A:1,B:3}, only B is
        /// logged, from 2 to 3.
        /// </summary>
        private void LogRecordOrRowUpdated(long nodeId, NodeTypes nodeType, ExtensionRecord newRecord, ExtensionRecord existingRecord,
            string prefix, bool logDeletedRows = false)
        {
            var newFields = newRecord.GetFields();
            if (newFields != null && newFields.Count > 0)
            {
                long? extensionLogId = null;

                foreach (var field in newFields)
                {
                    var oldValue = existingRecord[field.Name]?.ToString();
                    var newValue = field.Value?.ToString();
                    if (oldValue != newValue)
                    {
                        if (!extensionLogId.HasValue)
                        {
                            // Lazy init in case it is not needed
                            extensionLogId = AddInitialUpdateLogEntry(nodeId, nodeType, newRecord);
                            if (!extensionLogId.HasValue)
                                return; // Not possible to log this
                        }
                        if (nodeType == NodeTypes.EsdhDossier)
                            LogDB.ArchiveLogDetails(extensionLogId, "F2Dossier", prefix + field.Name, oldValue, newValue);
                        else if (nodeType == NodeTypes.EsdhCase)
                            LogDB.ArchiveLogDetails(extensionLogId, "F2Case", prefix + field.Name, oldValue, newValue);
                    }
                }
                // Fields that exist only in the old record are logged as removed, with a null new
                // value. Fields whose old value was already null are skipped, since null equals
                // null.
                if (logDeletedRows)
                {
                    var newFieldsSet = newFields.Select(f => f.Name).Distinct().ToHashSet();
                    foreach (var field in existingRecord.GetFields().WhereNot(f => newFieldsSet.Contains(f.Name)))
                    {
                        var oldValue = existingRecord[field.Name]?.ToString();
                        string newValue = null;
                        if (oldValue != newValue)
                        {
                            if (!extensionLogId.HasValue)
                            {
                                // Lazy init in case it is not needed
                                extensionLogId = AddInitialUpdateLogEntry(nodeId, nodeType, newRecord);
                                if (!extensionLogId.HasValue)
                                    return; // Not possible to log this
                            }
                            if (nodeType == NodeTypes.EsdhDossier)
                                LogDB.ArchiveLogDetails(extensionLogId, "F2Dossier", prefix + field.Name, oldValue, newValue);
                            else if (nodeType == NodeTypes.EsdhCase)
                                LogDB.ArchiveLogDetails(extensionLogId, "F2Case", prefix + field.Name, oldValue, newValue);
                        }
                    }
                }
            }
        }
        private void LogRecordCreated(long nodeId, NodeTypes nodeType)
        {
            AddInitialCreationLogEntry(nodeId, nodeType);
        }
        /// <summary>
        /// A deletion header is written first. Then each field with a non-null old value is logged
        /// with a null new value, for dossier and case nodes only.
        /// </summary>
        private void LogRecordDeleted(long nodeId, NodeTypes nodeType, ExtensionRecord recordToDelete)
        {
            var newFields = recordToDelete.GetFields();
            if (newFields != null && newFields.Count > 0)
            {
                long? extensionLogId = AddInitialDeletionLogEntry(nodeId, nodeType, recordToDelete);
                if (!extensionLogId.HasValue)
                    return; // Not possible to log this

                foreach (var field in newFields)
                {
                    var oldValue = recordToDelete[field.Name]?.ToString();
                    string newValue = null;
                    if (oldValue != newValue)
                    {
                        if (nodeType == NodeTypes.EsdhDossier)
                            LogDB.ArchiveLogDetails(extensionLogId, "F2Dossier", field.Name, oldValue, newValue);
                        else if (nodeType == NodeTypes.EsdhCase)
                            LogDB.ArchiveLogDetails(extensionLogId, "F2Case", field.Name, oldValue, newValue);
                    }
                }
            }
        }
        /// <summary>
        /// ExtensionRow derives from ExtensionRecord in this code, so a runtime type check decides
        /// whether the header describes a row or a record update.
        /// </summary>
        private long? AddInitialUpdateLogEntry(long nodeId, NodeTypes nodeType, ExtensionRecord record)
        {
            return record is ExtensionRow ?
                LogDB.WriteExtensionRowUpdated(nodeId, nodeType, CurrentUser)
                : LogDB.WriteExtensionRecordUpdated(nodeId, nodeType, CurrentUser);
        }
        private long? AddInitialCreationLogEntry(long nodeId, NodeTypes nodeType)
        {
            return LogDB.WriteExtensionRecordCreated(nodeId, nodeType, CurrentUser);
        }
        private long? AddInitialDeletionLogEntry(long nodeId, NodeTypes nodeType, ExtensionRecord record)
        {
            return LogDB.WriteExtensionRecordDeleted(nodeId, nodeType, CurrentUser);
        }
        /// <summary>
        /// Returns whatever the handler returns on failure. Every handler in this class throws, so
        /// in practice a failure always propagates as the mapped exception.
        /// </summary>
        private T ExecuteWithExtensionErrorHandling<T>(Func<T> func, Func<Exception, T> errorHandler)
        {
            try
            {
                return func();
            }
            catch (Exception ex)
            {
                return errorHandler(ex);
            }
        }
        /// <summary>
        /// Adapts void work to the generic version by returning UnitType.Value from both paths.
        /// </summary>
        private void ExecuteWithExtensionErrorHandling(Action action, Action<Exception> errorHandler)
        {
            ExecuteWithExtensionErrorHandling(() =>
            {
                action();
                return UnitType.Value;
            }, (ex) =>
            {
                errorHandler(ex);
                return UnitType.Value;
            });
        }
        /// <summary>
        /// Maps an SqlException to a typed exception and rethrows anything else unchanged. An XML
        /// error becomes a ValidationException, and other SQL errors become an
        /// InvalidOperationException naming the procedure when there is one. For example, delete on
        /// case 42 named CaseInfo gives "Failed to delete extension record (EsdhCase,42,CaseInfo)."
        /// It never returns, and T exists only so it fits a Func.
        /// </summary>
        private T ExtensionRecordErrorHandler<T>(NodeTypes? nodeType, long nodeId, string name, string action, Exception ex)
        {
            Exception e = ex;
            if (ex is SqlException sqlEx)
            {
                string element = nodeType == null ? $"{nodeId},{name}" : $"{nodeType},{nodeId},{name}";
                if (DBHandler.IsXmlException(ex))
                    e = new ValidationException(ex.Message, ex);
                else if (!string.IsNullOrEmpty(sqlEx.Procedure))
                    e = new InvalidOperationException($"Failed to {action} extension record ({element}). The exception had the procedure '{sqlEx.Procedure}'.", sqlEx);
                else
                    e = new InvalidOperationException($"Failed to {action} extension record ({element}).", sqlEx);
            }
            throw e;
        }
        private void ExtensionRecordErrorHandler(NodeTypes nodeType, long nodeId, string name, string action, Exception ex)
        {
            ExtensionRecordErrorHandler<UnitType>(nodeType, nodeId, name, action, ex);
        }
        /// <summary>
        /// Same mapping for rows. A null id and position, as passed by list deletion, leave both
        /// slots empty, giving "(,)" in the message.
        /// </summary>
        private T ExtensionRowErrorHandler<T>(Guid? id, int? position, string action, Exception ex)
        {
            Exception e = ex;
            if (ex is SqlException sqlEx)
            {
                if (DBHandler.IsXmlException(ex))
                    e = new ValidationException(ex.Message, ex);
                else if (!string.IsNullOrEmpty(sqlEx.Procedure))
                    e = new InvalidOperationException($"Failed to {action} extension row ({id},{position}). The exception had the procedure '{sqlEx.Procedure}'.", sqlEx);
                else
                    e = new InvalidOperationException($"Failed to {action} extension row ({id},{position}).", sqlEx);
            }
            throw e;
        }
        private void ExtensionRowErrorHandler(Guid? id, int? position, string action, Exception ex)
        {
            ExtensionRowErrorHandler<UnitType>(id, position, action, ex);
        }


        /// <summary>
        /// Names one field to be checked. For row checks, the owning list name is passed in this
        /// form as the row's Parent.
        /// </summary>
        public class FieldValidationArgs
        {
            public readonly string FieldName;
            public FieldValidationArgs(string fieldName)
            {
                FieldName = fieldName;
            }
        }
        /// <summary>
        /// Carries a list name together with the row checks that VerifyListAccess runs for each of
        /// its rows.
        /// </summary>
        public class ListFieldValidationArgs : FieldValidationArgs
        {
            public readonly List<RowValidationArgs> Rows;
            public ListFieldValidationArgs(string fieldName, List<RowValidationArgs> rows) : base(fieldName)
            {
                Rows = rows;
            }
        }
        /// <summary>
        /// Describes a row check. RowId identifies the row, Parent holds the list name, and
        /// RowFields holds the fields to check within the row.
        /// </summary>
        public class RowValidationArgs
        {
            public readonly Guid? RowId;
            public readonly List<FieldValidationArgs> RowFields;
            public readonly FieldValidationArgs Parent;
            public RowValidationArgs(Guid? rowId, FieldValidationArgs parent, List<FieldValidationArgs> rowFields)
            {
                RowId = rowId;
                Parent = parent;
                RowFields = rowFields;
            }
        }
        /// <summary>
        /// Subclasses supply the checks, and this base class fixes their order. Row-scoped checks
        /// run between PromoteRow and DemoteRow, and when PromoteRow returns false they are skipped
        /// while list-level checks still run. Adding checks the add expression, then the list, then
        /// the fields. Deleting checks the row-scoped expressions first and the list last.
        /// </summary>
        public abstract class FieldAccessValidatorBase
        {
            public abstract void VerifyAccess(FieldValidationArgs args);
            protected abstract void VerifyDeleteRowAccessExpression(RowValidationArgs args);
            protected abstract void VerifyAddRowAccessExpression(RowValidationArgs args);
            protected abstract void VerifyRowAccessExpression(RowValidationArgs args);
            protected abstract bool PromoteRow(string listName, Guid? rowId);
            protected abstract void DemoteRow();

            /// <summary>
            /// The finally block calls DemoteRow even when a check throws, so the validator never
            /// stays promoted to a row after a failure.
            /// </summary>
            private void VerifyRowWithoutListAccess(RowValidationArgs args)
            {
                if (PromoteRow(args.Parent.FieldName, args.RowId))
                {
                    try
                    {
                        VerifyRowAccessExpression(args);
                        args.RowFields.ForEach((rf) => VerifyAccess(rf));
                    }
                    finally
                    {
                        DemoteRow();
                    }
                }
            }
            /// <summary>
            /// The list name is checked before the row and its fields.
            /// </summary>
            public void VerifyRowAccess(RowValidationArgs args)
            {
                VerifyAccess(args.Parent);
                VerifyRowWithoutListAccess(args);
            }
            /// <summary>
            /// Checks the list itself, then every row it carries, each inside its own promote and
            /// demote.
            /// </summary>
            public void VerifyListAccess(ListFieldValidationArgs args)
            {
                VerifyAccess(args);
                args.Rows?.ForEach((r) => VerifyRowWithoutListAccess(r));
            }
            public void VerifyAddRowAccess(RowValidationArgs args)
            {
                VerifyAddRowAccessExpression(args);
                VerifyAccess(args.Parent);
                if (PromoteRow(args.Parent.FieldName, args.RowId))
                {
                    try
                    {
                        args.RowFields.ForEach((rf) => VerifyAccess(rf));
                    }
                    finally
                    {
                        DemoteRow();
                    }
                }
            }
            public void VerifyDeleteRowAccess(RowValidationArgs args)
            {
                if (PromoteRow(args.Parent.FieldName, args.RowId))
                {
                    try
                    {
                        VerifyDeleteRowAccessExpression(args);
                        VerifyRowAccessExpression(args);
                    }
                    finally
                    {
                        DemoteRow();
                    }
                }
                VerifyAccess(args.Parent);
            }
        }
        /// <summary>
        /// Grants every check and writes each one to the debug log. It remembers the last promoted
        /// row only so that the demote message can name it.
        /// </summary>
        public class CLoggingFieldAccessValidator : FieldAccessValidatorBase
        {
            private Guid? RowId;
            private string ListName;
            public override void VerifyAccess(FieldValidationArgs args)
            {
                Logger.Debug("Validate access to " + args.FieldName);
            }
            protected override void DemoteRow()
            {
                Logger.Debug($"Demoting row {RowId} in list {ListName}");
            }
            protected override bool PromoteRow(string listName, Guid? rowId)
            {
                ListName = listName;
                RowId = rowId;
                Logger.Debug($"Promoting row {RowId} in list {ListName}");
                return true;
            }
            protected override void VerifyAddRowAccessExpression(RowValidationArgs args)
            {
                Logger.Debug("Validate added row access in list " + args.Parent.FieldName);
            }
            protected override void VerifyDeleteRowAccessExpression(RowValidationArgs args)
            {
                Logger.Debug($"Validate delete row access for row {args.RowId} in list {args.Parent.FieldName}");
            }
            protected override void VerifyRowAccessExpression(RowValidationArgs args)
            {
                Logger.Debug($"Validate access to row with index {args.RowId} in list {args.Parent.FieldName}");
            }
        }
        /// <summary>
        /// Grants every check and always promotes, so calling through it never throws.
        /// UpdateOrReplaceRow detects this type and skips its field comparison.
        /// </summary>
        public class CEmptyFieldAccessValidator : FieldAccessValidatorBase
        {
            public override void VerifyAccess(FieldValidationArgs args)
            {
            }
            protected override void DemoteRow()
            {
            }
            protected override bool PromoteRow(string listName, Guid? rowId)
            {
                return true;
            }
            protected override void VerifyAddRowAccessExpression(RowValidationArgs args)
            {
            }
            protected override void VerifyDeleteRowAccessExpression(RowValidationArgs args)
            {
            }
            protected override void VerifyRowAccessExpression(RowValidationArgs args)
            {
            }
        }
    }
}
