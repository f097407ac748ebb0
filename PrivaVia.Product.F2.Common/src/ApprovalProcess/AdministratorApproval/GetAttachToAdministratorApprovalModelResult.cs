using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval
{

    /// <summary>
    /// Used as  MVC Model.
    /// </summary>
    public class GetAttachToAdministratorApprovalModelResult
    {

        /// <summary>
        /// Available templates.
        /// </summary>
        public List<AdministratorApprovalTemplateDTO> AdministratorApprovalTemplates { get; set; }

        /// <summary>
        /// Selected templates.
        /// </summary>
        public AdministratorApprovalTemplateDTO SelectedTemplate { get; set; }

        /// <summary>
        /// Error message if there is an error.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Creates object.
        /// </summary>
        public GetAttachToAdministratorApprovalModelResult() { }

        /// <summary>
        /// Creates object.
        /// </summary>
        /// <param name="administratorApprovalTemplates">Administrator approval templates. Cannot be null.</param>
        /// <param name="selectedTemplate">Selected template. Can be null.</param>
        /// <param name="errorMessage">Error message. Null if no errors.</param>
        public GetAttachToAdministratorApprovalModelResult(List<AdministratorApprovalTemplateDTO> administratorApprovalTemplates, AdministratorApprovalTemplateDTO selectedTemplate, string errorMessage = null)
        {
            // Only the template list is checked for null, so an empty list is allowed and a null
            // list fails here rather than later when the view enumerates it. The selected template
            // and error message may both stay null.
            AdministratorApprovalTemplates = administratorApprovalTemplates ?? throw new ArgumentNullException(nameof(administratorApprovalTemplates));
            // A null selection is valid and means no template is chosen yet.
            SelectedTemplate = selectedTemplate;
            ErrorMessage = errorMessage;
        }

    }

}
