namespace PrivaVia.Product.F2.Common.Templates;


/// <summary>
///     Service contract for the CRUD functionality of document templates
/// </summary>
public interface IDocumentTemplateService
{
    /// <summary>
    ///     Creates a new document template
    /// </summary>
    /// <param name="args"><see cref="CreateDocumentTemplateArgs" /></param>
    /// <returns>Document object for the created template</returns>
    Document CreateDocumentTemplate(CreateDocumentTemplateArgs args);

    /// <summary>
    ///     Deletes document templates
    /// </summary>
    /// <param name="args"><see cref="DeleteDocumentTemplatesArgs"/></param>
    /// <returns>List of documents that couldn't be deleted because of errors, if any</returns>
    DeleteDocumentTemplatesResult DeleteDocumentTemplates(DeleteDocumentTemplatesArgs args);

    /// <summary>
    ///     Replaces a template's content with another one
    /// </summary>
    /// <param name="args"><see cref="ReplaceDocumentTemplateContentArgs" /></param>
    /// <returns>Document object for the replaced template</returns>
    Document ReplaceDocumentTemplateContent(ReplaceDocumentTemplateContentArgs args);

    /// <summary>
    ///     Searches for document templates based on search criteria
    /// </summary>
    /// <param name="args"><see cref="SearchForDocumentTemplatesArgs" /></param>
    /// <returns><see cref="SearchForDocumentTemplatesResult" /></returns>
    SearchForDocumentTemplatesResult SearchForDocumentTemplates(SearchForDocumentTemplatesArgs args);

    /// <summary>
    /// Returns the locations beneath the given location for the given template path.
    /// </summary>
    TemplateLocation[] GetTemplateSubLocations(TemplateLocation location, string locationTemplatePath);

    /// <summary>
    /// Builds the location tree for one organization; includeStandard controls whether standard
    /// locations are added.
    /// </summary>
    TemplateLocation[] GetTemplateLocationsTree(int organizationId, bool includeStandard);
}
