/*
 * Stores, reads and copies per-node extension data rows keyed by node type, node id and process
 * name, each holding an XML payload. CreateOrUpdate drives writes: it optionally checks access and
 * the owning case or dossier, runs a retried read-then-create-or-update through the generic
 * Handler, and re-reads the row. The Before/After overrides do the side work for each write: they
 * assert node locks, derive full-text and column search data from the process specification,
 * rebuild searchable element constituents and raise domain events. PrepareUpdateNode and
 * CompleteUpdateNode share the OriginalCase/OriginalDossier properties, so they must run as a pair
 * on the same instance within one CreateOrUpdate call. Static helpers convert payloads between XML
 * and dictionaries or typed models.
 */
namespace PrivaVia.Cabinet.Server.Server.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Xml.Linq;
    using PrivaVia.CaseManagement.Extensibility.Common;
    using PrivaVia.CaseManagement.Extensibility.Server.Modules.ExtensionStore;
    using PrivaVia.Cabinet.Server.LoggingProvider;
    using PrivaVia.Cabinet.Server.Server.F2;
    using PrivaVia.Cabinet.Server.Server.Case;
    using PrivaVia.Cabinet.Server.Server.NodeLock;
    using PrivaVia.Database;
    using PrivaVia.Database.Generic;
    using PrivaVia.ErrorHandling;
    using PrivaVia.Functional;
    using PrivaVia.Product.F2.Common;
    using PrivaVia.Utility;
    using PrivaVia.Product.F2.Common.CurrentUser;
    using static PrivaVia.Product.F2.Common.NodeAccess;
    using PrivaVia.Castle;
    using System.Data.SqlClient;
    using System.Linq;
    using log4net;
    using Extensions.Specification;
    using PrivaVia.CaseManagement.Extensibility;

    using ExtensionData = PrivaVia.Product.F2.Common.ExtensionData;
    using ExtensibilityExtensionData = PrivaVia.CaseManagement.Extensibility.Server.Modules.ExtensionStore.ExtensionData;

    /// <summary>
    /// Handles extension data for cases, dossiers and other node types. It hands itself to its own
    /// GenericHandler as notification receiver, and its overridden Before/After methods are where
    /// lock checks, search data and events are tied to each create and update.
    /// </summary>
    public class ExtensionDataHandler : NotificationReceiver
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ExtensionDataHandler));
        /// <summary>
        /// Localizing formatter used for every user-facing message below; arguments fill the {0},
        /// {1} placeholders of the text.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public const string CaseExtensionData_ProcessName = "CaseExtensionData";
        public const string DossierExtensionData_ProcessName = "DossierExtensionData";

        /// <summary>
        /// Holds the two standard process names. IsBuiltinProcess tests membership, and
        /// CreateOrUpdate passes that result to the write-access check.
        /// </summary>
        private static readonly HashSet<string> BuiltinProcesses = new HashSet<string>
        {
            CaseExtensionData_ProcessName,
            DossierExtensionData_ProcessName
        };

        /// <summary>
        /// Generic row access for the ExtensionData table; constructed with this instance as
        /// receiver, so writes through it reach the hooks below.
        /// </summary>
        protected GenericHandler<ExtensionData> Handler;
        /// <summary>
        /// Receives the column values built by ExtractColumnText, merged per node id.
        /// </summary>
        protected ExtensionSearchDataHandler SearchDataHandler;
        /// <summary>
        /// Stores the constituents extracted in the after-hooks, keyed by extension data id.
        /// </summary>
        protected ExtensionDataSearchableElementConstituentHandler SearchableElementConstituentHandler;
        /// <summary>
        /// Used by the before-hooks to refuse writes to locked nodes.
        /// </summary>
        protected NodeLockService LockService;

        /// <summary>
        /// The current user service 
        /// </summary>
        public ICurrentUserService CurrentUserService 
        {
            get
            {                
                // Resolved from the container on every access; nothing is cached, so each read of
                // CurrentUserInfo goes through this lookup.
                return PrivaVia.Castle.ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
            }
        }        

        private ICurrentUserInformation CurrentUserInformation 
        { 
            get
            {
                // Context of the resolved current user service.
                return CurrentUserService.Context;
            }
        }

        private EsdhUserInfo CurrentUserInfo 
        { 
            get
            {
                // User info used for access checks, log naming and error messages.
                return CurrentUserInformation.CurrentUserInfo;
            }
        }

        /// <summary>
        /// Set by PrepareUpdateNode and read by CompleteUpdateNode, so it carries state between the
        /// two calls.
        /// </summary>
        protected F2Dossier OriginalDossier { get; set; }
        /// <summary>
        /// Case counterpart of OriginalDossier, with the same set-then-read lifecycle.
        /// </summary>
        protected F2Case OriginalCase { get; set; }

        public ExtensionDataHandler()
        {
            // Reads CurrentUserInfo, so a current user context must be resolvable when the handler
            // is constructed.
            var loggingProvider = LoggingProviderFactory.Construct(GenericHandler<ExtensionData>.GetRelationName(typeof(ExtensionData)), CurrentUserInfo);
            Handler = new GenericHandler<ExtensionData>(this, loggingProvider);
            SearchDataHandler =  new ExtensionSearchDataHandler();
            SearchableElementConstituentHandler = new ExtensionDataSearchableElementConstituentHandler();
            LockService = new NodeLockService();
        }

        /// <summary>
        /// Create or update a row based on node type, node id and process name.
        /// </summary>        
        /// <returns> The created or updated extension data </returns>
        public ExtensionData CreateOrUpdate(ExtensionData data, bool updateNode = false)
        {
            // Unpacks the row's key and data into the main overload and discards the created flag;
            // access is not checked because checkAccess keeps its default.
            var created = false;
            return CreateOrUpdate(data.NodeType, data.NodeId, data.ProcessName, data.Data, out created, updateNode);
        }

        public ExtensionData CreateOrUpdate(int nodeType, long nodeId, string processName, string data, bool updateNode = false, bool checkAccess = false)
        { 
            // The created flag is dropped; callers that need to know whether a row was inserted
            // use the overload with the out parameter.
            var created = false;
            return CreateOrUpdate(nodeType, nodeId, processName, data, out created, updateNode, checkAccess: checkAccess);
        }

        public ExtensionData CreateOrUpdate(int nodeType, long nodeId, string processName, string data, out bool created, bool updateNode = false, Func<string, string> dataBuilder = null, bool checkAccess = false)
        {
            // The access check comes first, so a denied caller causes no node preparation and no
            // database write.
            if (checkAccess)
                AccessHandler.VerifySpecializedWriteAccessToNode(nodeId, IsBuiltinProcess(processName));

            // Set by the failure callbacks given to Retry and rethrown once Retry returns.
            // internalCreated records which branch ran in the last attempt.
            Exception fail = null;
            bool internalCreated = false;

            // Node preparation happens before the retry loop, so a missing node or an active
            // editor aborts before any extension row is touched.
            if (updateNode)
                PrepareUpdateNode(nodeType, nodeId);

            ExceptionRetryManager.Retry(
                () =>
                    {
                        // Returns null only when no matching row exists and no row for this node
                        // is visible even through a dirty read; otherwise the row is re-read with
                        // a lock.
                        var extData = GetExtensionDataForCreateOrUpdate(nodeType, nodeId, processName);
                        if (extData == null)
                        {
                            // On create, dataBuilder is called with null because there is no
                            // previous payload. When a builder is given, the data argument is
                            // ignored.
                            extData = new ExtensionData
                                          {
                                              NodeType = nodeType,
                                              NodeId = nodeId,
                                              ProcessName = processName,
                                              Data = dataBuilder != null ? dataBuilder(null) : data,
                                              LastUpdated = DateTime.Now
                                          };
                            Handler.Create(extData);
                            internalCreated = true;
                        }
                        else
                        {
                            // On update, dataBuilder receives the stored payload, so callers can
                            // merge into it instead of replacing it. Without a builder the payload
                            // is overwritten with data.
                            extData.Data = dataBuilder != null ? dataBuilder(extData.Data) : data;
                            extData.LastUpdated = DateTime.Now;
                            Handler.Update(extData);
                            internalCreated = false;
                        }
                    },

                // retry if possibility for a duplicate key conflict
                ex => DBHandler.IsViolationOfAnyDuplicateConstraint(ex),
                // log if possibility for a duplicate key conflict
                ex =>
                {
                    // Duplicate-key failures can come from a concurrent insert of the same key;
                    // this callback logs the exception and keeps it for rethrow.
                    Logger.Error(string.Format("Failed to create or update extension data ({0},{1},{2}). Logging last exception.", nodeType, nodeId, processName), ex);
                    fail = ex;
                },

                // retry any other exception as well
                ex => !DBHandler.IsViolationOfAnyDuplicateConstraint(ex),
                ex =>
                {
                    // Counterpart for all other exceptions; it also stores the exception, so
                    // whichever failure is recorded last is the one rethrown.
                    Logger.Error(string.Format("Failed to create or update extension data ({0},{1},{2}).", nodeType, nodeId, processName), ex);
                    fail = ex;
                },
                3, 0, 0);

            if (fail != null)
            {
                // A database XML error is turned into a ValidationException with the same message;
                // any other failure is rethrown unchanged.
                if (DBHandler.IsXmlException(fail))
                    throw new ValidationException(fail.Message);
                throw fail;
            }

            // The node's timestamp is written only after the extension row was written without a
            // recorded failure.
            if (updateNode)
                CompleteUpdateNode(nodeType);

            // The out flag is assigned only on this successful path, from the branch the final
            // attempt took.
            created = internalCreated;

            // Returns a fresh read rather than the in-memory object, so the caller gets the stored
            // row and the read-access check in GetEntryNullable applies again.
            return Get(nodeType, nodeId, processName);
        }

        private ExtensionData GetExtensionDataForCreateOrUpdate(int nodeType, long nodeId, string processName)
        {
            // First read is taken without a lock to avoid locking when nothing exists yet.
            ExtensionData extData = GetEntryNullable(nodeType, nodeId, processName, false);
            // Example: no row for (case, 42, "X") and no row at all for node 42 gives null, and
            // the caller creates. If node 42 has any other row, even uncommitted, the locked read
            // below runs.
            if (extData == null && !ExtensionDataIsBeingCreatedBySomeoneElse(nodeId))
            {
                return null;
            }

            // An existing row is always re-read with a lock before it is updated.
            return GetEntryNullable(nodeType, nodeId, processName, true);
        }

        /// <summary>
        /// Counts every row for the node id across all node types and process names. WITH (NOLOCK)
        /// makes uncommitted inserts from other transactions visible too.
        /// </summary>
        private static bool ExtensionDataIsBeingCreatedBySomeoneElse(long nodeId)
        {
            DBHandler handler = new DBHandler();
            
            const string query = "SELECT count(*) from ExtensionData WITH (NOLOCK) WHERE nodeId = @param1";
            
            int count = (int)handler.ExecuteScalar(query, nodeId);
            
            return count > 0;
        }

        /// <summary>
        /// Direct and un authorized update of extension data.
        /// </summary>
        /// <param name="id">Id of the extension data.</param>
        /// <param name="xml">New value of the data attribute.</param>
        public void Update(long id, string xml, bool checkAccess = false)
        {
            // Loads with a row lock. checkAccess is forwarded to Get, which checks specialized
            // read access on the row's node. No dataBuilder or retry is involved here.
            var entry = Get(id, true, checkAccess);
            entry.Data = xml;
            entry.LastUpdated = DateTime.Now;
            Handler.Update(entry);
        }

        public void Delete(long id)
        {
            // Removes the row by its primary id through Handler; this method takes no access flag.
            Handler.DeleteById(id);
        }

        /// <summary>
        /// Casts the enum and forwards to the int overload.
        /// </summary>
        public ExtensionData CreateOrUpdateStandardDictionary(NodeTypes nodeType, long nodeId, Dictionary<string, object> dict) => CreateOrUpdateStandardDictionary((int)nodeType, nodeId, dict);
        /// <summary>
        /// Create or update a row with standard name from a dictionary.
        /// </summary>        
        /// <returns> The created or updated extension data </returns>
        public ExtensionData CreateOrUpdateStandardDictionary(int nodeType, long nodeId, Dictionary<string, object> dict)
        {
            bool created;
            // Example: a dossier node type gives DossierExtensionData_ProcessName; a case type,
            // like any other non-dossier type, gives CaseExtensionData_ProcessName.
            return CreateOrUpdateStandardDictionary(nodeType, nodeId, NodeTypeToStandardProcessName(nodeType), dict, out created);
        }

        /// <summary>
        /// Create or update a row with standard name from a dictionary.
        /// </summary>        
        /// <returns> The created or updated extension data </returns>
        public ExtensionData CreateOrUpdateStandardDictionary(int nodeType, long nodeId, string processName, Dictionary<string, object> dict, out bool created, bool updateNode = false, bool checkAccess = false)
        {
            // The whole dictionary is serialized and passed as data, so it replaces the stored
            // payload rather than merging keys into it.
            string data = ExtensionDataDict2Xml(dict);
            ExtensionData entry = CreateOrUpdate(nodeType, nodeId, processName, data, out created, updateNode, checkAccess: checkAccess);
            return entry;
        }

        /// <summary>
        /// Copy all extension data such as subscriptionId, template settings etc. from the old version to the new version. The version should have the same nodeType as the original version.
        /// </summary>
        /// <param name="nodeType">Node Type </param>
        /// <param name="nodeId">The original version</param>
        /// <param name="newVersionNodeId">The new version</param>
        public void CopyToNewVersion(int nodeType, long nodeId, long newVersionNodeId)
        {
            // Each source row is written to the target through CreateOrUpdate. A target row with
            // the same process name is overwritten, rows under other process names on the target
            // stay, and every copy runs the write hooks.
            IList<ExtensionData> entries = Handler.Read("nodeType = @param1 AND nodeId = @param2", nodeType, nodeId);
            foreach (ExtensionData entry in entries)
            {
                CreateOrUpdate(nodeType, newVersionNodeId, entry.ProcessName, entry.Data);
            }
        }

        public void CopyToExistingVersion(int nodeType, long nodeId, long existingVersionNodeId)
        {
            // All rows of the target are deleted first, so after the copy the target has exactly
            // the source's process names.
            Handler.Delete("nodeType = @param1 AND nodeId = @param2", nodeType, existingVersionNodeId);
            CopyToNewVersion(nodeType, nodeId, existingVersionNodeId);
        }

        /// <summary>
        /// Used <see cref="Get(int, long, string, bool)"/> instead!
        /// <para/>
        /// Get an object based on its id.
        /// </summary>
        /// <param name="id">The object's id.</param>
        /// <param name="useLock">Lock the row if true.</param>
        /// <returns>The requested object.</returns>
        public ExtensionData Get(long id, bool useLock, bool checkAccess = false)
        {            
            // useLock is passed to Handler. Any access check uses the node id of the loaded row,
            // so it runs after the read.
            ExtensionData entry = Handler.Get(id, useLock);

            if (checkAccess)
                AccessHandler.VerifySpecializedReadAccessToNode(entry.NodeId);

            return entry;
        }

        /// <summary>
        /// Get an object based on node id and process name.
        /// </summary>
        /// <param name="nodeType">Node Type </param>
        /// <param name="nodeId">The nodeid of the case with the extension data.</param>
        /// <param name="processName">The process name of the extension data pair.</param>
        /// <param name="useLock">Lock the row if true.</param>
        /// <returns>The requested object.</returns>
        public ExtensionData Get(int nodeType, long nodeId, string processName, bool useLock = false)
        {
            // Same as GetEntryNullable and may return null when no row matches.
            ExtensionData entry = GetEntryNullable(nodeType, nodeId, processName, useLock);

            return entry;
        }

        public ExtensionData GetEntryNullable(int nodeType, long nodeId, string processName, bool useLock = false)
        {
            // Read access is checked for every lookup, whether or not the row exists.
            if (!AccessHandler.AccessRightRead(nodeId, CurrentUserInfo))
                throw new AccessDeniedException(_("No permission to get extension data for node {0}, staffid: {1}", nodeId, CurrentUserInfo.StaffId));

            // Returns null when nothing matches the node type, node id and process name.
            ExtensionData entry = Handler.ReadSingleNullable(
                useLock, 
                "nodeType = @param1 AND nodeId = @param2 AND processName = @param3", 
                nodeType, nodeId, processName);
            return entry;
        }

        public ExtensionData Get(long nodeId, string processName)
        {
            ExtensionData entry = GetEntryNullable(nodeId, processName);

            return entry;
        }

        /// <summary>
        /// Same check as the overload above, but the query matches the node id and process name
        /// under any node type.
        /// </summary>
        public ExtensionData GetEntryNullable(long nodeId, string processName)
        {
            if (!AccessHandler.AccessRightRead(nodeId, CurrentUserInfo))
                throw new AccessDeniedException(_("No permission to get extension data for node {0}, staffid: {1}", nodeId, CurrentUserInfo.StaffId));

            ExtensionData entry = Handler.ReadSingleNullable("nodeId = @param1 AND processName = @param2", nodeId,
                                                              processName);
            return entry;
        }

        public Dictionary<string, object> GetStandardDictionaryEntry(NodeTypes nodeType, long nodeId) => GetStandardDictionaryEntry((int)nodeType, nodeId);
        public Dictionary<string, object> GetStandardDictionaryEntry(int nodeType, long nodeId) => GetStandardDictionaryEntry(nodeType, nodeId, NodeTypeToStandardProcessName(nodeType));

        public Dictionary<string, object> GetStandardDictionaryEntry(int nodeType, long nodeId, string processName)
        {
            ExtensionData entry = Get(nodeType, nodeId, processName);
            // An empty dictionary is returned both when no row exists and when its Data is null.
            if (entry?.Data != null)
                return ExtensionDataXml2Dict(entry.Data);
            return new Dictionary<string, object>();
        }

        public List<ExtensionData> GetEntries(int nodeType, long nodeId, bool checkAccess = false)
        {
            // Unlike GetEntryNullable, read access is verified here only when checkAccess is set.
            if (checkAccess)
                AccessHandler.VerifySpecializedReadAccessToNode(nodeId);

            var entries = Handler.Read("nodeType = @param1 AND nodeId = @param2", nodeType,  nodeId);
            return entries;
        }

        public List<string> GetActiveExtensions(int nodeType, long nodeId)
        {
            // Reads only the process names, straight through DBHandler, with no access check. The
            // result has one entry per row of the node.
            DBHandler dbHandler = new DBHandler();
            string cmd = "select processName from ExtensionData where nodeType = @nodeType and nodeId = @nodeId";
            var activeExtensions = dbHandler.Command(cmd)
                .Parameter("@nodeType", nodeType)
                .Parameter("@nodeId", nodeId)
                .Read(r => (string)r["processName"])
                .ToList();

            return activeExtensions;
        }


        public override void BeforeCreate(object obj)
        {
            // The lock check runs before any derived data is built, so a locked node causes no
            // search data writes.
            ExtensionData entry = (ExtensionData)obj;
            LockService.AssertNotLocked(entry.NodeId);

            // Both extractions run before base.BeforeCreate. SearchableText is set on the row
            // before it is stored, while column values are written to the search data handler
            // right away.
            ExtractSearchableText(entry);
            ExtractColumnText(entry);

            base.BeforeCreate(obj);
        }

        public override void AfterCreate(object obj)
        {
            // Base notification runs before the constituents and the event are produced.
            base.AfterCreate(obj);

            var extensionData = (ExtensionData)obj;

            // Constituents are keyed on the row's Id, so they are rebuilt in the after-hook, once
            // the row has been written.
            ExtractSearchableElementConstituents(extensionData);

            // The event carries a copy in the extensibility module's type, with only the fields
            // set by CopyExtensionData.
            var eventData = new ExtensibilityExtensionData();

            CopyExtensionData(eventData, (ExtensionData)obj);           
            
            PrivaVia.Utility.DomainEvents.Raise(new ExtensionDataCreatedDomainEvent(eventData));
        }

        public override void BeforeUpdate(object obj, object original)
        {
            ExtensionData entry = (ExtensionData)obj;
            ExtensionData oldEntry = (ExtensionData)original;
            // The new node must be unlocked. If the update moves the row to another node, the old
            // node is checked as well.
            LockService.AssertNotLocked(entry.NodeId);
            if (entry.NodeId != oldEntry.NodeId)
                LockService.AssertNotLocked(oldEntry.NodeId);

            // Search text and column values are recomputed from the new payload on every update.
            ExtractSearchableText(entry);
            ExtractColumnText(entry);

            base.BeforeUpdate(entry, original);
        }

        public override void AfterUpdate(object obj, object original)
        {
            base.AfterUpdate(obj, original);

            var extensionData = (ExtensionData)obj;

            // Constituents for this Id are replaced with those from the new payload before the
            // updated event is raised.
            ExtractSearchableElementConstituents(extensionData);

            var eventData = new ExtensibilityExtensionData();

            CopyExtensionData(eventData, (ExtensionData)obj);

            PrivaVia.Utility.DomainEvents.Raise(new ExtensionDataUpdatedDomainEvent(eventData));
        }        

        /// <summary>
        /// Copies Data, Id, NodeId, NodeType and ProcessName. LastUpdated and SearchableText are
        /// not carried over.
        /// </summary>
        public static void CopyExtensionData(ExtensibilityExtensionData dst, ExtensionData src)
        {
            dst.Data = src.Data;
            dst.Id = src.Id;
            dst.NodeId = src.NodeId;
            dst.NodeType = src.NodeType;
            dst.ProcessName = src.ProcessName;
        }

        private void ExtractSearchableText(ExtensionData entry)
        {
            // Only processes with a specification get searchable text; otherwise SearchableText
            // keeps its current value.
            if (ExtensionProcessSpecificationSet.Instance.ContainsKey(entry.ProcessName))
            {
                var processSpec = ExtensionProcessSpecificationSet.Instance[entry.ProcessName];

                if (processSpec.EnableDebugging)
                    Logger.Debug("Extract searchable text for '" + entry.ProcessName + "'.");

                // XML parse problems are reported through
                // ThrowExtensionProcessSpecificationException, which aborts the write with an
                // ExtensionProcessSpecificationException.
                entry.SearchableText = processSpec.FulltextSearch.ExtractSearchableTextFromXmlData(
                    entry.GetXmlDocument(ThrowExtensionProcessSpecificationException),
                    processSpec.EnableDebugging);
            }
        }

        private void ExtractColumnText(ExtensionData entry)
        {            
            // Processes without a specification produce no column data and no call to the search
            // data handler.
            if (ExtensionProcessSpecificationSet.Instance.ContainsKey(entry.ProcessName))
            {
                ExtensionProcessSpecification processSpec = ExtensionProcessSpecificationSet.Instance[entry.ProcessName];
                ExtensionSearchDataSpecification searchSpec = processSpec.SearchData;

                if (processSpec.EnableDebugging)
                    Logger.Debug("Extract column texts for '" + entry.ProcessName + "'.");

                var data = new ExtensionSearchDataArgs();

                // Each column is resolved to a search field by node type. Only case and dossier
                // nodes have a mapping lookup, so for other node types every column is skipped.
                foreach (PrivaVia.Cabinet.Server.Server.Extensions.Specification.ColumnSpecification columnSpec in searchSpec.ColumnSpecifications)
                {
                    string columnName = columnSpec.Name;
                    ExtensionSearchFieldReference searchMapping = null;
                    if (entry.NodeType == (int)NodeTypes.EsdhCase)
                        searchMapping =
                            ExtensionSearchDataHandler.SearchDataMapping.GetFieldNumberForCase(
                                entry.ProcessName, columnName);
                    else if (entry.NodeType == (int)NodeTypes.EsdhDossier)
                        searchMapping =
                            ExtensionSearchDataHandler.SearchDataMapping.GetFieldNumberForDossier(
                                entry.ProcessName, columnName);

                    if (searchMapping != null)
                    {
                        // The payload is parsed again for each mapped column.
                        string columnText = columnSpec.ExtractSearchDataFromXmlData(
                            entry.GetXmlDocument(ThrowExtensionProcessSpecificationException),
                            processSpec.EnableDebugging);
                        if (processSpec.EnableDebugging)
                            Logger.Debug(String.Format("Extracted column text '{0}' for column '{1}'.", columnText,
                                                        columnName));

                        // FieldNumber is 1-based, hence the index FieldNumber-1. Example: an Int
                        // field numbered 3 with text "17" sets IntColumns[2] = 17. Empty text
                        // leaves the slot unset, while text that cannot be parsed, such as "abc",
                        // throws and aborts the write.
                        if (searchMapping.FieldType == ExtensionSearchFieldReference.FieldTypeEnum.Bool)
                        {
                            bool value;
                            // bool.TryParse accepts only "true" or "false" in any letter case, so
                            // text such as "1" or "yes" throws below.
                            if (bool.TryParse(columnText, out value))
                                data.BoolColumns[searchMapping.FieldNumber-1] = value;
                            else if (!string.IsNullOrEmpty(columnText))
                                throw new InvalidOperationException(
                                    $"Invalid boolean '{columnText}' in extension data for process {entry.ProcessName}, column {columnName} and node ID {entry.NodeId}");
                        }
                        else if (searchMapping.FieldType == ExtensionSearchFieldReference.FieldTypeEnum.Int)
                        {
                            int value;
                            if (int.TryParse(columnText, out value))
                                data.IntColumns[searchMapping.FieldNumber-1] = value;
                            else if (!string.IsNullOrEmpty(columnText))
                                throw new InvalidOperationException(
                                    $"Invalid integer '{columnText}' in extension data for process {entry.ProcessName}, column {columnName} and node ID {entry.NodeId}");
                        }
                        // String columns take the text as is, including null or empty, with no
                        // validation.
                        if (searchMapping.FieldType == ExtensionSearchFieldReference.FieldTypeEnum.String)
                        {
                            data.StringColumns[searchMapping.FieldNumber-1] = columnText;
                        }
                        if (searchMapping.FieldType == ExtensionSearchFieldReference.FieldTypeEnum.DateTime)
                        {
                            DateTime value;
                            // DateTime.TryParse uses the current culture, so the same text may
                            // parse differently under other cultures.
                            if (DateTime.TryParse(columnText, out value))
                                data.DateTimeColumns[searchMapping.FieldNumber-1] = value;
                            else if (!string.IsNullOrEmpty(columnText))
                                throw new InvalidOperationException(
                                    $"Invalid date-time '{columnText}' in extension data for process {entry.ProcessName}, column {columnName} and node ID {entry.NodeId}");
                        }
                    }
                    else if (processSpec.EnableDebugging)
                        Logger.Debug("Did not find any search mapping for column '" + columnName + "'.");
                }

                // We could have an option to not store all the rows, but it should work to just store them all        
                SearchDataHandler.CreateOrMergeWithExisting(entry.NodeId,  data);
            }
        }

        private void ExtractSearchableElementConstituents(ExtensionData entry)
        {
            // Constituents are built only for processes that have a specification.
            if (ExtensionProcessSpecificationSet.Instance.ContainsKey(entry.ProcessName))
            {
                ExtensionProcessSpecification processSpec = ExtensionProcessSpecificationSet.Instance[entry.ProcessName];
                SearchableElementConstituentsSpecification searchableElementConstituentsSpec = processSpec.SearchableElementConstituents;

                List<string> warnings;
                List<ExtensionDataSearchableElementConstituent> extensionDataSearchableConstituents = searchableElementConstituentsSpec.ExtractSearchableElementConstituentsFromXml(entry.GetXmlDocument(ThrowExtensionProcessSpecificationException), processSpec.EnableDebugging, out warnings);

                // Extraction warnings are logged at error level but do not abort the write.
                if (warnings != null)
                {
                    foreach (string warning in warnings)
                        Logger.ErrorFormat("ExtensionData with id = {0} caused a warning during constituent extraction: {1}", entry.Id, warning);
                }

                // The extracted list replaces any constituents already stored for this extension
                // data id.
                SearchableElementConstituentHandler.CreateOrReplaceExisting(entry.Id, extensionDataSearchableConstituents);
            }
        }

        /// <summary>
        /// Check if some ExtensionData have been updated after updatedSince. Typically, this can be used to check if anything has changed in the users project data.
        /// </summary>
        public List<long> ExtensionDataUpdatedForNodeSince(long nodeId, string extraWhereClause, DateTime updatedSince)
        {
            DBHandler h = new DBHandler();
            // Only rows with lastupdated strictly later than updatedSince are returned, and no
            // access check is made.
            string sqlCode = @"   select 
                              id 
                          from 
                              ExtensionData 
                          where 
                             nodeId = @nodeId and
                             lastupdated > @updatedSince";
            
            // extraWhereClause is appended as raw SQL after "and", so it must be a valid predicate
            // over ExtensionData columns. It cannot bind parameters other than @nodeId and
            // @updatedSince.
            if (string.IsNullOrEmpty(extraWhereClause) == false) 
                sqlCode += string.Format(" and {0}", extraWhereClause);

            SqlCommand cmd = h.BuildCommand(sqlCode);
            cmd.Parameters.AddWithValue("@updatedSince", updatedSince);
            cmd.Parameters.AddWithValue("@nodeId", nodeId);
            
            DataSet ds = h.SqlQuery(cmd);
            List<long> list = new List<long>();
            // The id column is cast to long directly, one list entry per returned row.
            foreach (DataRow row in ds.Tables[0].Rows)
                list.Add((long)row[0]);
            return list;
        }

        private void PrepareUpdateNode(int nodeType, long nodeId)
        {
            // Only dossier and case node types are prepared; for any other type this does nothing
            // and the Original properties stay as they were.
            if(nodeType == (int)NodeTypes.EsdhDossier)
            {
                F2DossierHandler dossierHandler = new F2DossierHandler();
                // A null result is reported as missing read access for the current user.
                this.OriginalDossier = dossierHandler.Read(nodeId, true);
                if (this.OriginalDossier == null)
                    throw new AccessDeniedException(_("The user {0} does not have read access to dossier with nodeid: {1}.",
                        this.CurrentUserInfo.Username, nodeId), false, true);

                List<F2ConcurrentEditorInfo> activeDossierEditors = DocumentEditorsHandler.GetAllDocumentEditors(NodeBase.DocumentLockKey(this.OriginalDossier.NodeId),
                    this.CurrentUserInfo);
                // Any active editor blocks the update. When the current user is among them the
                // message says so; otherwise it names the first editor and when their editing
                // started.
                if (activeDossierEditors.Count > 0)
                {
                    bool iAmDossierEditor = activeDossierEditors.Any(e => e.UserId == this.CurrentUserInfo.StaffId);
                    if (iAmDossierEditor)
                    {
                        string error = _("The dossier '{0}' cannot be updated because you are currently editing it.", this.OriginalDossier.Title);
                        throw new AccessDeniedException(error, false, true);
                    }

                    var error2 = _("The dossier '{0}' cannot be updated because it has been locked by {1} at {2}.",
                      this.OriginalDossier.Title, activeDossierEditors[0].UserName, activeDossierEditors[0].StartTime.ToDefaultDateTimeString());
                    throw new AccessDeniedException(error2, false, true);
                }
            }

            if(nodeType == (int)NodeTypes.EsdhCase)
            {
                var caseService = new CaseService();
                // Same flow as the dossier branch, using the case service and the case's lock key.
                this.OriginalCase = caseService.Read(nodeId, true, false);
                if (this.OriginalCase == null)
                    throw new AccessDeniedException(_("The user {0} does not have read access to case with nodeid: {1}.",
                        this.CurrentUserInfo.Username, nodeId), false, true);

                List<F2ConcurrentEditorInfo> activeCaseEditors = DocumentEditorsHandler.GetAllDocumentEditors(NodeBase.DocumentLockKey(this.OriginalCase.NodeId),
                    this.CurrentUserInfo);
                if (activeCaseEditors.Count > 0)
                {
                    bool iAmCaseEditor = activeCaseEditors.Any(e => e.UserId == this.CurrentUserInfo.StaffId);
                    if (iAmCaseEditor)
                    {
                        string error = _("The case '{0}' cannot be updated because you are currently editing it.", this.OriginalCase.Title);
                        throw new AccessDeniedException(error, false, true);
                    }

                    var error2 = _("The case '{0}' cannot be updated because it has been locked by {1} at {2}.",
                      this.OriginalCase.Title, activeCaseEditors[0].UserName, activeCaseEditors[0].StartTime.ToDefaultDateTimeString());
                    throw new AccessDeniedException(error2, false, true);
                }
            }
        }

        /// <summary>
        /// Relies on PrepareUpdateNode having loaded the matching Original property in the same
        /// CreateOrUpdate call; it sets LastUpdated to now and writes the node back.
        /// </summary>
        private void CompleteUpdateNode(int nodeType)
        {            
            if (nodeType == (int)NodeTypes.EsdhDossier)
            {
                this.OriginalDossier.LastUpdated = DateTime.Now;
                F2DossierHandler dossierHandler = new F2DossierHandler();
                dossierHandler.Update(this.OriginalDossier, null, null, null, false);
            }

            if (nodeType == (int)NodeTypes.EsdhCase)
            {
                this.OriginalCase.LastUpdated = DateTime.Now;
                CaseHandler caseHandler = new CaseHandler();
                caseHandler.Update(this.OriginalCase, null, null, null, null);
            }
        }

        public static string NodeTypeToStandardProcessName(int nodeType)
        {
            // Only the dossier type maps to the dossier name; every other value, including unknown
            // types, maps to the case name.
            return nodeType == (int)NodeTypes.EsdhDossier ? DossierExtensionData_ProcessName : CaseExtensionData_ProcessName;
        }

        public static void ThrowExtensionProcessSpecificationException(string msg, Exception ex)
        {
            // Passed as the error callback to GetXmlDocument, so payload parse errors surface as
            // this specification exception.
            throw new ExtensionProcessSpecificationException(msg, ex);
        }

        public static Dictionary<string, object> ExtensionDataXml2Dict(string xml)
        {
            var dict = new Dictionary<string, object>();
            // The standard key/value XML is read into a fresh dictionary, so keys absent from the
            // XML are simply missing.
            ExtensibilityUtility.DeserializeStandardKeyValueXml(xml, dict);
            return dict;
        }

        public static string ExtensionDataDict2Xml(Dictionary<string, object> dict)
        {
            // Counterpart of ExtensionDataXml2Dict, producing the standard key/value XML.
            return ExtensibilityUtility.SerializeStandardKeyValueXml(dict);
        }


        public static T Deserialize<T>(ExtensionData d)
        {
            // Reads the row's Data as XML of type T, using the shared serializer instance for T.
            using (var reader = new StringReader(d.Data))
            {
                var result = XmlSerializerSingleton<T>.Deserialize(reader);
                return result;
            }
        }

        public static string Serialize<T>(T model)
        {
            using (TextWriter stream = new StringWriter())
            {
                // Serializes into a string writer and returns the text, which is suitable for a
                // payload's Data.
                XmlSerializerSingleton<T>.Serialize(stream, model);
                var result = stream.ToString();
                return result;
            }
        }

        public static bool IsBuiltinProcess(string processName)
        {
            // True only for the two standard process names; the comparison is case-sensitive.
            return BuiltinProcesses.Contains(processName);
        }
    }
}
