/*
 * Describes a dossier that case help has checked, together with the list of change types it
 * suggests.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.CaseHelp
{
    [Serializable]
    public class CaseHelpResult
    {
        public long DossierNodeId { get; set; }

        public int? SenderDocId { get; set; }

        public bool DossierArchived { get; set; }

        public string DossierTitle { get; set; }

        public long DocumentNumber { get; set; }

        public string ResponsibleUnitTitle { get; set; }

        public bool HasAccessRestriction { get; set; }

        public CaseHelpResult()
        {
        }

        public CaseHelpResult(List<SuggestedChangeType> suggestedChanges)
        {
            SuggestedChanges = suggestedChanges;
        }

        public List<SuggestedChangeType> SuggestedChanges { get; set; }

        /// <summary>
        /// False for both a null and an empty list; the parameterless constructor leaves
        /// SuggestedChanges null.
        /// </summary>
        public bool HasSuggestions => SuggestedChanges != null && SuggestedChanges.Count > 0;
    }
}
