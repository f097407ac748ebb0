/*
 * Wraps a GenericHandler for PublicDisclosureDocument rows, handling saving, deleting and lookups
 * by dossier ids or by source document node ids. Save works as an insert-or-update and returns the
 * stored row read back by id.
 */
using System.Collections.Generic;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Database.Generic;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure
{
  public class PublicDisclosureDocumentHandler
  {
    private static readonly ILog Logger = LogManager.GetLogger(typeof(PublicDisclosureDocumentHandler)); 
    private readonly ICurrentUserInformation CurrentUserInformation;
    private readonly GenericHandler<PublicDisclosureDocument> Handler;
    public PublicDisclosureDocumentHandler()
    {
      CurrentUserInformation = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
      Handler = new GenericHandler<PublicDisclosureDocument>();
    }

    /// <summary>
    /// A zero Id, or an Id with no stored row, leads to a Create. The id returned by Create is then
    /// used for the read-back, so the result can carry a different Id than the object passed in.
    /// </summary>
    public PublicDisclosureDocument Save(PublicDisclosureDocument publicDisclosureDocument)
    {
      var id = publicDisclosureDocument.Id;
      if (id == 0) id = (long)Handler.Create(publicDisclosureDocument);
      else
      {
        var existing = Handler.Get(publicDisclosureDocument.Id, true);
        if (existing == null) id = (long)Handler.Create(publicDisclosureDocument);
        else Handler.Update(publicDisclosureDocument);
      }
      return Handler.Get(id);
    }
    
    public void DeletePublicDisclosureDocument(PublicDisclosureDocument doc)
    {
      Handler.Delete(doc);
    }

    public List<PublicDisclosureDocument> GetDocumentsForPublicDisclosure(List<long> publicDisclosureDossierIds)
    {      
      // Selects documents whose publicDisclosureDossier_Id is in the given list, reading across
      // all of the listed dossiers in one call.
      return Handler.ReadFromIds(publicDisclosureDossierIds, "publicDisclosureDossier_Id", 100); 
    }

    public List<PublicDisclosureDocument> GetDocumentsForPublicDisclosureByNodeIds(List<long> documentNodeIds)
    {
      return Handler.ReadFromIds(documentNodeIds, "OriginalDocument_NodeId", 100); 
    }

    /// <summary>
    /// The node id goes in as a query parameter, so it returns one document row for each disclosure
    /// dossier that holds the given source document.
    /// </summary>
    public List<PublicDisclosureDocument> GetPublicDisclosureDossiersForDocument(long document_NodeId)
    {
      return Handler.Read("OriginalDocument_NodeId = @param1", document_NodeId);
    } 
  }
}
