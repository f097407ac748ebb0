using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.EnumType;
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.Case;

public class ActionCodeEnumTypeItemInfoHandler : EnumTypeItemInfoHandler
{
    /// <summary>
    /// Allowed values for the ActionCodeAutoCompleterSearchResults app setting; matching ignores
    /// case.
    /// </summary>
    public enum AutoCompleterSearchResults
    {
        All,
        RestrictByJournalPlan
    }

    public ActionCodeEnumTypeItemInfoHandler() { }

    /// <summary>
    /// Read from config on every call. A missing or blank setting means All; any other unknown
    /// value throws.
    /// </summary>
    public static AutoCompleterSearchResults ActionCodeAutoCompleterSearchResults
    {
        get
        {
            //Check with config if ActionCode AutoCompleter shall only find ActionCodeEnumTypeItem
            //that only exists in ActionCodeRequirement for the active/selected JournalPlanCode
            //ActionCodeRequirementsAreMandatory must be set to true in order for this restriction
            //to make sense
            var searchRes = AutoCompleterSearchResults.All;
            var autoCompleterSearchRes = ConfigurationManager.AppSettings["ActionCodeAutoCompleterSearchResults"];
            if (!string.IsNullOrWhiteSpace(autoCompleterSearchRes))
            {
                // Enum.TryParse also accepts numeric text, so "1" parses as RestrictByJournalPlan.
                if (!Enum.TryParse(autoCompleterSearchRes, true, out searchRes))
                {
                    string message = "Unable to parse ActionCodeAutoCompleterSearchResults from configstring: " +
                        "'{0}'. Please fix the ActionCodeAutoCompleterSearchResults setting in web.config. " +
                        "Valid values are '{1}'";
                    string validValues = string.Join(",", Enum.GetNames(typeof(AutoCompleterSearchResults)));
                    throw new ApplicationException(String.Format(message, autoCompleterSearchRes, validValues));
                }
            }
            return searchRes;
        }
    }

	/// <summary>
	/// Returns matching actioncodes, only applicable ActioNcodes will be returned
	/// </summary>
	/// <param name="searchArguments"></param>
	/// <param name="maxResults"></param>
	/// <returns></returns>
	public List<EnumTypeItemInfo> ActionCodeSearch(ActionCodeEnumSearchArguments searchArguments, int maxResults)
    {
        //Pay attention to ActionCodeAutoCompleterSearchResults config setting
        //to see if journal plan search should be initially restricted to 
        //ActionCodeRequirement for the currently selected JournalPlanCode
        if (ActionCodeAutoCompleterSearchResults == AutoCompleterSearchResults.All)
            //The user can always remove the restriction by this canned method
            searchArguments.LimitToRequirementsBySelectedJournalPlan = false;
        var searchClause = new ActionCodeEnumSearchWhereClauseGenerator(searchArguments, maxResults);
        return SearchWithInfo(searchClause);
    }


}
