/*
 * Holds four collections of saved searches: standard, personal, per-unit search lists and per-unit
 * inbox/desktop/archive sets. The constructor sets each collection to an empty list, so callers
 * can add to them without null checks. RemoveUnsupportedSearchTemplatesSearches prunes the
 * standard, personal and per-unit search lists in place. It removes each search whose arguments
 * name a search template id that does not appear among the supplied case search templates.
 * UnitLists is never filtered.
 */
using PrivaVia.Product.F2.Common.SearchTemplates.DTOs;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common
{
    public class SavedSearchCollection
    {
        private List<SavedSearch> _standardSearches;
        private List<SavedSearch> _personalSearches;
        private List<UnitSearches> _unitSearches;
		private List<UnitLists> _unitLists;

		public List<SavedSearch> StandardSearches
		{
			get
			{
				return _standardSearches;
			}
			set
			{
				_standardSearches = value;
			}
		}
		public List<SavedSearch> PersonalSearches
		{
			get
			{
				return _personalSearches;
			}
			set
			{
				_personalSearches = value;
			}
		}
		public List<UnitSearches> UnitSearches
		{
			get
			{
				return _unitSearches;
			}
			set
			{
				_unitSearches = value;
			}
		}
		public List<UnitLists> UnitLists
		{
			get
			{
				return _unitLists;
			}
			set
			{
				_unitLists = value;
			}
		}

		public SavedSearchCollection()
		{
			StandardSearches = new List<SavedSearch>();
			PersonalSearches = new List<SavedSearch>();
			UnitSearches = new List<UnitSearches>();
			UnitLists = new List<UnitLists>();
		}

		/// <summary>
		/// Requires searchTemplates and its CaseSearchTemplates to be non-null whenever any search
		/// carries a template id, and every UnitSearches entry to have a non-null Searches list.
		/// Searches without template arguments are always kept.
		/// </summary>
		public void RemoveUnsupportedSearchTemplatesSearches(SearchTemplatesDTO searchTemplates)
        {
            // Matches are gathered first and removed afterwards, because removing from a List<T>
            // inside its own foreach throws InvalidOperationException. One buffer is reused and
            // cleared between lists.
            var toBeRemovedSearches = new List<SavedSearch>();

			foreach (var search in StandardSearches)
            {
				if (hasUnsupportedSearchTemplateSearchArgs(search, searchTemplates))
                    toBeRemovedSearches.Add(search);
			}
			foreach (var search in toBeRemovedSearches)
				StandardSearches.Remove(search);

			toBeRemovedSearches.Clear();
			foreach (var search in PersonalSearches)
			{
				if (hasUnsupportedSearchTemplateSearchArgs(search, searchTemplates))
					toBeRemovedSearches.Add(search);
			}
			foreach (var search in toBeRemovedSearches)
				PersonalSearches.Remove(search);

			toBeRemovedSearches.Clear();
			foreach (var unitSearch in UnitSearches)
			{
				foreach (var search in unitSearch.Searches)
				{
					if (hasUnsupportedSearchTemplateSearchArgs(search, searchTemplates))
						toBeRemovedSearches.Add(search);
				}
				foreach (var search in toBeRemovedSearches)
					unitSearch.Searches.Remove(search);

				// Cleared after each unit, so the buffer only ever holds matches from the list of
				// the unit currently being pruned.
				toBeRemovedSearches.Clear();
			}
		}

		/// <summary>
		/// Example: template id 5 against case templates with ids 3 and 4 gives true, so the search
		/// is removed. A search with no arguments, no template arguments or a null template id
		/// gives false.
		/// </summary>
		private bool hasUnsupportedSearchTemplateSearchArgs(SavedSearch savedSearch, SearchTemplatesDTO searchTemplates)
		{
			return savedSearch.SearchArguments?.SearchTemplateSearchArgs?.SearchTemplateId != null &&
				!searchTemplates.CaseSearchTemplates.Exists(t => t.Id == savedSearch.SearchArguments.SearchTemplateSearchArgs.SearchTemplateId);
		}
	}
}
