using PrivaVia.Product.F2.Common.CaseTemplates;
using PrivaVia.Product.F2.Common.ProgressCodes;
using PrivaVia.Product.F2.Common.TaskManagement;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Cases
{
    public class GetNewF2CaseDataDTO
    {
        /// <summary>
        /// Suggested title and keywords for the new case.
        /// </summary>
        public SuggestionsForNewCase SuggestionsForNewCase { get; set; }

        public EsdhParty OrganizationByMembershipId { get; set; }

        public List<ProgressCode> ProgressCodes { get; set; }

        public GetCaseTemplatesDTO CaseTemplates { get; set; }
            
        public TaskGuideListDTO TaskGuides { get; set; }


        /// <summary>
        /// Starts empty rather than null, so callers can add to it or read it without a check.
        /// </summary>
        public List<EsdhParty> SuggestedSendersForCaseTemplates { get; set; } = new List<EsdhParty>();

        // The `SecurityGroup` property has been passed by the use of `MergeDocument()` at the point of calling new case. As we are passing a case as PRimaryParty Document Accecss lists are not transferred after creating the new case. D-036349
        public EsdhParty SecurityGroup { get; set; }
    }
}
