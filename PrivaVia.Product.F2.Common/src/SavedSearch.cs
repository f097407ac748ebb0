using System.Xml.Serialization;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;
using PrivaVia.Castle;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Product.F2.Common.SearchTemplates.DTOs;
using PrivaVia.Product.F2.Common.SearchTemplates.Utility;
using log4net;
using System.IO;

namespace PrivaVia.Product.F2.Common
{
	/// <summary>
	/// Represents a module search table. Will contain systemwide searches as well as personal searches.  
    /// There will be no other difference than the item will either have a null DOCID or a DOCID who corresponds
    /// to a relational userdata item in the database.
	/// </summary>
    [Relation("SavedSearch")]
	public class SavedSearch
	{
        /// <summary>
        /// Represents one saved search. A null DocId marks a systemwide search; a set DocId marks a
        /// search owned by that user.
        /// </summary>
        public static ILog logger = LogManager.GetLogger(typeof(SavedSearch));

		#region properties

		/// <summary>
        /// corresponds to the datarow-ID in the database
        /// Can be used as a unique identifier
		/// </summary>
		[Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
		public long Id { get; set; }

		/// <summary>
		/// corresponds to the ID of the organization
		///  
		///  Not used - all searches are now root level
		/// </summary>
		public int? OrgId { get; set; }

		/// <summary>
        /// corresponds to personal module searches
        /// to limit the search we have on a per user base
		/// _much_ security issues and scalability issues!
		/// </summary>
		public int? DocId { get; set; }

		/// <summary>
		/// decimals are not allowed!
		/// If priority is not supplied, then DateCreated will be used instead 
		/// (The higher the acutal priority value, the more prioritety it has)
		/// </summary>
		public int Priority { get; set; }

		/// <summary>
		/// the title corresponds to the text that will
		/// be shown in the listbox
		/// </summary>
		public string Title { get; set; }

        /// <summary>
        /// Defines if the search should cached or not.
        /// </summary>
        public bool IsBlankSearch { get; set; }

        /// <summary>
        /// The saved standard search
        /// </summary>
        [Mapping(Field = Field.Simple, ColumnName = "StandardSearchType")]
        public BuiltinSearch? BuiltinSearchType { get; set; }

		/// <summary>
		/// The actual seralized data that represents
		/// the search-arguments. This should only be set
		/// by SearchArguments setter and Serializer-getting by _SearchArguments_
		/// </summary>
        public string SearchCriteria { get; set; }

	    /// <summary>
	    /// Deserialized from SearchCriteria on first read and cached. After that, changes to
	    /// SearchCriteria are not seen until a new value is assigned here. Setting this does not
	    /// update SearchCriteria.
	    /// </summary>
	    [Mapping(Field.Ignored)]
	    public F2DossierSearchArguments SearchArguments
	    {
            get 
            {
                if (_searchArguments == null)
                {
                    _searchArguments = DeserializeSearchArguments(SearchCriteria);
                }

                return _searchArguments;
            }
            set { _searchArguments = value; }
        }

        /// <summary>
        /// Indicates whether this SavedSearch corresponds to a SearchArguments that is 
        /// built in to F2.
        /// </summary>
        [Mapping(Field.Ignored)]
	    public bool IsBuiltinSearch
        {
            // Both null and BuiltinSearch.None count as a non-builtin search.
            get { return this.BuiltinSearchType != null && this.BuiltinSearchType != BuiltinSearch.None; }
        }

        private F2DossierSearchArguments _searchArguments = null;

        /// <summary>
        /// These runtime-only values are not persisted. CopyAllFrom copies the refresh intervals
        /// and unread values but not DossierCount.
        /// </summary>
        [Mapping(Field.Ignored)]
        public int? RefreshIntervalSecondsWhenActiveDossiers { get; set; }
        [Mapping(Field.Ignored)]
        public int? RefreshIntervalSecondsWhenActiveCases { get; set; }
        [Mapping(Field.Ignored)]
        public int? RefreshIntervalSecondsWhenActiveDocuments { get; set; }
        [Mapping(Field.Ignored)]
        public int? RefreshIntervalSecondsWhenActiveRequisitions { get; set; }
        [Mapping(Field.Ignored)]
        public int? UnReadCount { get; set; }
        [Mapping(Field.Ignored)]
        public bool UnReadCountLimitExceeded { get; set; }
        [Mapping(Field.Ignored)]
        public int? DossierCount { get; set; }

        #endregion


        #region constructors

        public SavedSearch()
		{
		}

		/// <summary>
		/// Field-Default constructor
		/// </summary>
        public SavedSearch( long id, int? orgId, int? docId, string title, int priority, string searchCriteria, bool isBlankSearch, BuiltinSearch? builtinSearchType)
		{
			this.Id = id;
			this.OrgId = orgId;
            this.DocId = docId;
            this.Title = title;
            this.Priority = priority;
            SearchCriteria = searchCriteria;
            this.IsBlankSearch = isBlankSearch;
            this.BuiltinSearchType = builtinSearchType;
		}

        /// <summary>
        /// Copy constructor
        /// </summary>
        public SavedSearch(SavedSearch savedSearch)
        {
            // Copies field by field, but the cached search arguments are not copied, so the copy
            // deserializes its own on first use.
            this.CopyAllFrom(savedSearch);
        }

        /// <summary>
        /// Copies all references from one instance of a SavedSearch to another.
        /// </summary>
        /// <param name="copyFrom"></param>
        public void CopyAllFrom(SavedSearch copyFrom)
        {
            // Reference-type values are shared with the source, not cloned.
            this.Id = copyFrom.Id;
            this.OrgId = copyFrom.OrgId;
            this.DocId = copyFrom.DocId;
            this.Title = copyFrom.Title;
            this.Priority = copyFrom.Priority;
            this.SearchCriteria = copyFrom.SearchCriteria;
            this.IsBlankSearch = copyFrom.IsBlankSearch;
            this.BuiltinSearchType = copyFrom.BuiltinSearchType;
            this.RefreshIntervalSecondsWhenActiveDossiers = copyFrom.RefreshIntervalSecondsWhenActiveDossiers;
            this.RefreshIntervalSecondsWhenActiveCases = copyFrom.RefreshIntervalSecondsWhenActiveCases;
            this.RefreshIntervalSecondsWhenActiveDocuments = copyFrom.RefreshIntervalSecondsWhenActiveDocuments;
            this.RefreshIntervalSecondsWhenActiveRequisitions = copyFrom.RefreshIntervalSecondsWhenActiveRequisitions;
            this.UnReadCount = copyFrom.UnReadCount;
            this.UnReadCountLimitExceeded = copyFrom.UnReadCountLimitExceeded;
        }

        #endregion


        #region convenience functions

        public override string ToString()
        {
            return this.Title;
        }

        #endregion

        #region security

        /// <summary>
        /// The serializer is created lazily and cached. It must know the NamedDate subclasses to
        /// read derived date types. Creation is not synchronized, so concurrent first calls may
        /// each build an instance.
        /// </summary>
        private static XmlSerializer _savedSearchSerializer = null;

        [Mapping(Field.Ignored)]
        public static XmlSerializer SavedSearchSerializer
        {
            get
            {
                if (_savedSearchSerializer == null)
                    _savedSearchSerializer = new XmlSerializer(typeof(F2DossierSearchArguments), NamedDate.GetSubclasses());
                return _savedSearchSerializer;
            }
        }

        /// <summary>
        /// Rebuilds template condition values after parsing, so stored values cannot add conditions
        /// the template does not define.
        /// </summary>
        public static F2DossierSearchArguments DeserializeSearchArguments(string searchCriteria)
        {
            var stream = new StringReader(searchCriteria);
            var result = SavedSearchSerializer.Deserialize(stream) as F2DossierSearchArguments;
            if (result.SearchTemplateSearchArgs != null) DeserializeCaseSearchTemplateArgs(result.SearchTemplateSearchArgs);
            return result;
        }

        /// <summary>
        /// Attaches the conditionvalues from the caseworker to the dossier search arguments.
        /// This prevents the caseworkers from being able to inject false conditionvalues into the search.
        /// </summary>
        /// <param name="searchTemplateSearchArgs">The search template search args.</param>
        public static void DeserializeCaseSearchTemplateArgs(SearchTemplateSearchArgs searchTemplateSearchArgs)
        {
			var settingsService = ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>();
            var availableSearchTemplates = settingsService.AvailableCaseSearchTemplates;
            // Null if there are no templates, no matching template id, or the template has no
            // condition values; the arguments are then left as parsed.
            List<SearchTemplateConditionValue> datExpectedConditionValues = availableSearchTemplates?.FirstOrDefault(i => i.Id == searchTemplateSearchArgs.SearchTemplateId)?.DossierSearchArguments?.SearchTemplateSearchArgs?.ConditionValues;

            if (datExpectedConditionValues == null)
            {
                return;
            }

            // The result keeps the template's order and count. Each expected value is paired with
            // the stored value of the same Id, or null if there is none. Stored values with
            // unknown Ids are dropped.
            var actualConditionValues = new List<SearchTemplateConditionValue>();
            foreach (var expectedConditionValue in datExpectedConditionValues)
            {
                SearchTemplateConditionValue copy = expectedConditionValue.CopyConditionValues(searchTemplateSearchArgs.ConditionValues.FirstOrDefault(cv => cv.Id == expectedConditionValue.Id));
                actualConditionValues.Add(copy);
            }
            searchTemplateSearchArgs.ConditionValues = actualConditionValues;
        }

        #region authorizationConvenience

        /// <summary>
        /// Only normal searches can have searches created below them. The user and the admin flag
        /// are not checked.
        /// </summary>
        public bool CanCreateBelow(bool isAdministrator, int currentUserId)
        {
            return this.SearchArguments.SearchType == SearchTypes.Normal;
        }

        /// <summary>
        /// Blank and builtin searches can never be deleted, even by administrators. Otherwise only
        /// the owner or an administrator may delete. Systemwide searches, with a null DocId, never
        /// match a user.
        /// </summary>
        public bool CanDelete(bool isAdministrator, int currentUserId)
        {
            // NOTE: If you change anything here, you may need to update the permission check on the database query as well, currently @SearchProvider.
            return !this.IsBlankSearch && !this.IsBuiltinSearch && ((this.DocId == currentUserId) || isAdministrator);
        }

        /// <summary>
        /// Only the owner or an administrator may rename. Searches with a null DocId are limited to
        /// administrators.
        /// </summary>
        public bool CanRename(bool isAdministrator, int currentUserId)
        {
            // NOTE: If you change anything here, you may need to update the permission check on the database query as well, currently @UpdateSavedSearchProvider.
            return isAdministrator || (this.DocId == currentUserId);
        }

        public bool CanMove(bool isAdministrator, int currentUserId)
        {
            // NOTE: If you change anything here, you may need to update the permission check on the database query as well, currently @ChangeSavedSearchPriorityProvider.
            return isAdministrator || (this.DocId == currentUserId);
        }

        public bool CanSetDefaultLayout(bool isAdministrator, int currentUserId)
        {
            // NOTE: If you change anything here, you may need to update the permission check on the database query as well, currently @UpdateSavedSearchProvider.
            return isAdministrator || (this.DocId == currentUserId);
        }

        #endregion

        #endregion
    }
}
