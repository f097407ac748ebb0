using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval
{
    /// <summary>
    /// Used as MVC Model.
    /// </summary>
    public class GetAttachToOnBehalfOfControlModelResult
    {

        /// <summary>
        /// Available templates.
        /// </summary>
        public List<AdministratorApprovalTemplateDTO> AdministratorApprovalTemplates { get; set; }

        /// <summary>
        /// Selected template.
        /// </summary>
        public AdministratorApprovalTemplateDTO SelectedTemplate { get; set; }

        /// <summary>
        /// Error message if there is an error.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Creates object.
        /// </summary>
        public GetAttachToOnBehalfOfControlModelResult() { }

        /// <summary>
        /// Creates object.
        /// </summary>
        /// <param name="administratorApprovalTemplates">Administrator approval templates. Cannot be null.</param>
        /// <param name="selectedTemplate">Selected template. Can be null.</param>
        /// <param name="errorMessage">Error message. Null if no errors.</param>
        public GetAttachToOnBehalfOfControlModelResult(List<AdministratorApprovalTemplateDTO> administratorApprovalTemplates, AdministratorApprovalTemplateDTO selectedTemplate, string errorMessage = null)
        {
            // Same rule as the administrator model: the list must not be null but may be empty,
            // while the selection and error message are optional.
            AdministratorApprovalTemplates = administratorApprovalTemplates ?? throw new ArgumentNullException(nameof(administratorApprovalTemplates));
            SelectedTemplate = selectedTemplate;
            ErrorMessage = errorMessage;
        }

    }
}
