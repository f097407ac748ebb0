/*
 * Maps a task guide's autocomplete definitions to three tables: one parent row per autocomplete,
 * plus child rows for its input and output field mappings linked by AutoComplete_Id.
 * AutoCompleteDataHandler.Create stores each parent first so that its generated Id can go into the
 * children. Reads rebuild AutoCompleteItem objects from the parent row and then fill Inputs and
 * Outputs from the child rows. Each item built by a read is offered to a static cache keyed by
 * Key, which lookups by key check first.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;
using CuttingEdge.Conditions;
using log4net;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    /// <summary>
    /// Row of the TaskGuideAutoComplete relation; the database assigns Id on insert, and
    /// TaskGuide_Id ties the row to its guide.
    /// </summary>
    [Relation("TaskGuideAutoComplete")]
    public class AutoCompleteData
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        public string Key { get; set; }

        public long TaskGuide_Id { get; set; }

        public string Url { get; set; }

        public string Secret { get; set; }

        public string Method { get; set; }

        public string Receiver { get; set; }

        public AutoCompleteData()
        { }

        /// <summary>
        /// Key and Url must both be non-empty, or the Conditions check throws before anything is
        /// copied; Id and TaskGuide_Id are left for the database and the caller to set.
        /// </summary>
        public AutoCompleteData(AutoCompleteItem ac)
        {
            Condition.Requires(ac.Key, "key").IsNotNullOrEmpty();
            Condition.Requires(ac.Url, "url").IsNotNullOrEmpty();

            Key = ac.Key;
            Url = ac.Url;
            Method = ac.Method;
            Secret = ac.Secret;
            Receiver = ac.Receiver;
        }
    }

    /// <summary>
    /// Child row holding one input mapping; AutoComplete_Id points at the parent row's Id.
    /// </summary>
    [Relation("TaskGuideAutoCompleteInput")]
    public class AutoCompleteInputData
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        public long AutoComplete_Id { get; set; }

        public string FieldName { get; set; }

        public string ServiceParameter { get; set; }

        public AutoCompleteInputData()
        { }

        public AutoCompleteInputData(AutoCompleteInputItem aci)
        {
            FieldName = aci.FieldName;
            ServiceParameter = aci.ServiceParameter;
        }
    }

    /// <summary>
    /// Child row for one output mapping, the same shape as the input row but stored in its own
    /// relation.
    /// </summary>
    [Relation("TaskGuideAutoCompleteOutput")]
    public class AutoCompleteOutputData
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        public long AutoComplete_Id { get; set; }

        public string FieldName { get; set; }

        public string ServiceParameter { get; set; }

        public AutoCompleteOutputData()
        { }

        public AutoCompleteOutputData(AutoCompleteOutputItem aci)
        {
            FieldName = aci.FieldName;
            ServiceParameter = aci.ServiceParameter;
        }
    }

    public class AutoCompleteDataHandler
    {
        protected static readonly ILog logger = LogManager.GetLogger(typeof(AutoCompleteDataHandler));

        public AutoCompleteDataHandler()
        {
            this.Handler = new GenericHandler<AutoCompleteData>();
            this.InputHandler = new AutoCompleteInputDataHandler();
            this.OutputHandler = new AutoCompleteOutputDataHandler();
        }

#pragma warning disable CS8618 // Non-nullable field is uninitialized. Consider declaring as nullable.
        protected GenericHandler<AutoCompleteData> Handler { get; set; }
        protected AutoCompleteInputDataHandler InputHandler { get; set; }
        protected AutoCompleteOutputDataHandler OutputHandler { get; set; }
#pragma warning restore CS8618

        /// <summary>
        /// Key is ac.Key
        /// </summary>
        protected static ConcurrentDictionary<string, AutoCompleteItem> Cache = new ConcurrentDictionary<string, AutoCompleteItem>();

        /// <summary>
        /// For each item, the parent row is inserted first because its returned Id becomes
        /// AutoComplete_Id on every input and output row. A null Inputs or Outputs list simply
        /// stores no children. Items created here are not put into the cache.
        /// </summary>
        public void Create(long guideId, IEnumerable<AutoCompleteItem> autoCompletes)
        {
            foreach (var ac in autoCompletes)
            {
                long acId = Create(new AutoCompleteData(ac) { TaskGuide_Id = guideId });
                if (ac.Inputs != null)
                {
                    foreach (var f in ac.Inputs)
                    {
                        InputHandler.Create(new AutoCompleteInputData(f) { AutoComplete_Id = acId });
                    }
                }
                if (ac.Outputs != null)
                {
                    foreach (var o in ac.Outputs)
                    {
                        OutputHandler.Create(new AutoCompleteOutputData(o) { AutoComplete_Id = acId });
                    }
                }
            }
        }

        /// <summary>
        /// Creates an Autocomplete and returns the Id of the autocomplete.
        /// </summary>
        public long Create(AutoCompleteData autoComplete)
        {
            Condition.Requires(autoComplete, "autoComplete").IsNotNull();

            return (long)Handler.Create(autoComplete);
        }

        /// <summary>
        /// Reads all parent rows for the guide, then runs two child queries per row, so a guide
        /// with three autocompletes costs seven queries. Each result is offered to the static
        /// cache, where TryAdd keeps any item already stored under that key.
        /// </summary>
        public List<AutoCompleteItem> GetAutoCompletesForTaskGuide(long guideId)
        {
            var items = Handler.Read("TaskGuide_Id = @guideId", new { guideId })
                .Select(ac => new AutoCompleteItem(ac)).ToList();

            foreach (var item in items)
            {
                item.Inputs = GetInputs(item.Id);
                item.Outputs = GetOutputs(item.Id);

                Cache.TryAdd(item.Key, item);
            }
            
            return items;
        }

        /// <summary>
        /// Checks the static cache before the database. On a miss, the first row with that Key is
        /// loaded with its inputs and outputs and then cached. A key found in neither returns null
        /// and caches nothing, and a null key makes the dictionary throw ArgumentNullException.
        /// </summary>
        public AutoCompleteItem? GetAutoComplete(string key)
        {
            AutoCompleteItem? item = null;
            if (Cache.TryGetValue(key, out item))
            {
                return item;
            }
            else
            {
                // The square brackets quote the column name Key, which is a reserved word in
                // T-SQL.
                item = Handler.Read("[Key] = @key", new { key })
                    .Select(a => new AutoCompleteItem(a))
                    .FirstOrDefault();
                if (item != null)
                {
                    item.Inputs = GetInputs(item.Id);
                    item.Outputs = GetOutputs(item.Id);

                    Cache.TryAdd(item.Key, item);
                }
                return item;
            }
        }

        /// <summary>
        /// Copies only FieldName and ServiceParameter, so the rows' Id and AutoComplete_Id do not
        /// reach the item.
        /// </summary>
        private List<AutoCompleteInputItem> GetInputs(long id)
        {
            return InputHandler.GetInputsForAutoComplete(id).Select(input => new AutoCompleteInputItem()
            {
                FieldName = input.FieldName,
                ServiceParameter = input.ServiceParameter
            }).ToList();
        }

        private List<AutoCompleteOutputItem> GetOutputs(long id)
        {
            return OutputHandler.GetOutputsForAutoComplete(id).Select(output => new AutoCompleteOutputItem()
            {
                FieldName = output.FieldName,
                ServiceParameter = output.ServiceParameter
            }).ToList();
        }
    }

    /// <summary>
    /// Stores input rows and reads them back by their parent's Id.
    /// </summary>
    public class AutoCompleteInputDataHandler
    {
        protected static readonly ILog logger = LogManager.GetLogger(typeof(AutoCompleteInputDataHandler));

        public AutoCompleteInputDataHandler()
        {
            Handler = new GenericHandler<AutoCompleteInputData>();
        }

#pragma warning disable CS8618 // Non-nullable field is uninitialized. Consider declaring as nullable.
        protected GenericHandler<AutoCompleteInputData> Handler { get; set; }
#pragma warning restore CS8618

        public void Create(AutoCompleteInputData input)
        {
            Handler.Create(input);
        }

        public List<AutoCompleteInputData> GetInputsForAutoComplete(long autoCompleteId)
        {
            return Handler.Read("AutoComplete_Id = @autoCompleteId", new { autoCompleteId });
        }
    }

    /// <summary>
    /// In-memory form of one autocomplete, built either from a definition or from a stored parent
    /// row.
    /// </summary>
    public class AutoCompleteItem
    {
        public long Id { get; set; }

        public string Key { get; set; }

        public string Url { get; set; }

        public string Method { get; set; }

        public string Secret { get; set; }

        public string Receiver { get; set; }

        public List<AutoCompleteInputItem> Inputs { get; set; }
        public List<AutoCompleteOutputItem> Outputs { get; set; }

        /// <summary>
        /// Id stays 0 here, since a definition has no stored row yet. An input with no FieldName
        /// takes its Expression instead. Inputs and Outputs stay null when the definition has none,
        /// and Secret and Receiver are copied only when JwtAuthorization is present.
        /// </summary>
        public AutoCompleteItem(AutoCompleteDefinition autoComplete)
        {
            Key = autoComplete.Key;
            Url = autoComplete.Url;
            Method = autoComplete.Method;

            if (autoComplete.Inputs != null)
                Inputs = autoComplete.Inputs.Select(i => new AutoCompleteInputItem()
                {
                    FieldName = i.FieldName ?? i.Expression,
                    ServiceParameter = i.ServiceParameter
                }).ToList();

            if (autoComplete.Outputs != null)
                Outputs = autoComplete.Outputs.Select(o => new AutoCompleteOutputItem()
                {
                    FieldName = o.FieldName,
                    ServiceParameter = o.ServiceParameter
                }).ToList();

            if (autoComplete.JwtAuthorization != null)
            {
                Secret = autoComplete.JwtAuthorization.Secret;
                Receiver = autoComplete.JwtAuthorization.Receiver;
            }
        }

        /// <summary>
        /// Copies only the parent row's columns; Inputs and Outputs stay null until the handler
        /// fills them from the child rows.
        /// </summary>
        public AutoCompleteItem(AutoCompleteData autoComplete)
        {
            this.Id = autoComplete.Id;
            this.Key = autoComplete.Key;
            this.Url = autoComplete.Url;
            this.Method = autoComplete.Method;
            this.Secret = autoComplete.Secret;
            this.Receiver = autoComplete.Receiver;
        }
    }

    public class AutoCompleteInputItem
    {
        public string FieldName { get; set; }

        public string ServiceParameter { get; set; }
    }

    public class AutoCompleteOutputItem
    {
        public string FieldName { get; set; }

        public string ServiceParameter { get; set; }
    }

    public class AutoCompleteRequest
    {
#pragma warning disable CS8618 // Non-nullable field is uninitialized. Consider declaring as nullable.
        public string F2SessionId { get; set; }
        public int F2PartyNo { get; set; }
        public string F2Username { get; set; }
        public long CaseId { get; set; }
        public string Query { get; set; }
        public ExternalRequestInput[] Inputs { get; set; }
#pragma warning restore CS8618
    }
}
