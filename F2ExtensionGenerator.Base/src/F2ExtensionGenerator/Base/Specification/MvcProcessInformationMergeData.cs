/*
 * Carries the values merged into the process information templates. Some members are finished
 * strings of generated code, and others are specification objects passed along whole, such as Web,
 * ContactInformation, GeoPositionsInformation, SignatureInformation, PaymentInformation and
 * ReplyInformation. Products is the only member that needs the Products namespace imported here.
 * Every member is a plain settable property, so it is null until the caller fills it.
 */
using F2ExtensionGenerator.Base.Specification.Products;

namespace F2ExtensionGenerator.Base.Specification
{
    /// <summary>
    /// The values merged into the process information templates
    /// ("SubmissionMvcProcessInformation", "MyCasesMvcProcessInformation"); the strings are C# code.
    /// </summary>
    public class MvcProcessInformationMergeData
    {
        public string ExtensionName { get; set; }
        public string ExtensionTitle { get; set; }
        public WebInformation Web { get; set; }
        public string PropertyInitialization { get; set; }
        public string ContentSecurityPolicy { get; set; }
        public string Scripts { get; set; }
        public string Styles { get; set; }
        public string ResourceInitialization { get; set; }
        public ContactInformation ContactInformation { get; set; }
        public ContactPropertiesInformation ContactPropertiesInformation { get; set; }
        public string ContactPropertiesInformationAdditionalFields { get; set; }
        /// <summary>
        /// This is a string rather than a number, so the page number reaches the template as text.
        /// </summary>
        public string SummaryPageNo { get; set; }
        public GeoPositionsInformation GeoPositionsInformation { get; set; }
        public string MinimapInfo { get; set; }
        public string DropDownLists { get; set; }
        public string AllResourcesList { get; set; }
        public string AllPropertiesList { get; set; }
        public string AllVariablesList { get; set; }
        public string LayoutBuilder { get; set; }
        public string PageBuilders { get; set; }
        public SignatureInformation SignatureInformation { get; set; }
        /// <summary>
        /// Products holds the product objects, while ProductsBuilder beside it holds a string.
        /// </summary>
        public ProductList Products { get; set; }
        public string ProductsBuilder { get; set; }
        public PaymentInformation PaymentInformation { get; set; }
        public ReplyInformation ReplyInformation { get; set; }
        public string ExternalValidationsForPageBuilder { get; set; }
        public string DefaultValuesBuilder { get; set; }
        public string WebActionInitialization { get; set; }
        public string AutoCompleteInitialization { get; set; }
        public string LastPageCanModifyProductExpression { get; set; }
        public string ListOnLoadHandlers { get; set; }
        public string MyCasesLayout { get; set; }
    }
}
