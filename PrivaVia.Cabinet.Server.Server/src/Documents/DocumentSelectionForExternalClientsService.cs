/*
 * Sends a user's selection of documents to an external client's callback URL and passes back that
 * client's answer. SendSelectedDocuments checks its arguments and looks up the client definition.
 * It then turns each node id into an entry of OutgoingDocumentSelectionArgs and chooses JSON or
 * XML from the client's configured format. It posts that body with a bearer header built by
 * GetAuthorizationHeader. A 2xx reply may carry an OutgoingDocumentSelectionResult, whose Ok and
 * Message become the returned DocumentSelectionResult, and every failure reaches the caller as a
 * UIApplicationException.
 */
using System;
using System.Collections.Generic;
using System.Net;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.Authentication.Server.OAuth2.ClientValidation;
using PrivaVia.JWT;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Documents;
using PrivaVia.Security;
using CuttingEdge.Conditions;
using log4net;
using Newtonsoft.Json;
using Ramone;
// ReSharper disable RedundantUsingDirective
using static PrivaVia.Cabinet.Server.Server.Documents.DocumentsAppSettings;
using System.Xml.Serialization;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Documents
{
  /// <summary>
  /// The body posted to the client. The XML root name and namespace matter only when the client's
  /// format is XML, and State is copied from the caller's arguments as is.
  /// </summary>
  [XmlRoot("SelectedDocuments", Namespace = "http://privavia.com/f2/document-selection/schema")]
  public class OutgoingDocumentSelectionArgs
  {
    /// <summary>
    /// Serialized as one Documents element with a Document child per entry, in the order the node
    /// ids were given.
    /// </summary>
    [XmlArray("Documents")]
    [XmlArrayItem("Document")]
    public List<Document> Documents { get; set; }
    public string State { get; set; }

    public class Document
    {
      public long Id { get; set; }
      public string Title { get; set; }
      public long Size { get; set; }
      public string FileType { get; set; }
    }
  }

  /// <summary>
  /// An optional reply body from the client, decoded only for a 200 response whose content length
  /// is not zero.
  /// </summary>
  [XmlRoot("Result", Namespace = "http://privavia.com/f2/document-selection/schema")]
  public class OutgoingDocumentSelectionResult
  {
    public bool Ok { get; set; }
    public string Message { get; set; }
  }

  public class DocumentSelectionForExternalClientsService
  {
    private static ILog Logger = LogManager.GetLogger(typeof(DocumentSelectionForExternalClientsService));
    /// <summary>
    /// Every user-facing exception text in the service passes through this delegate, called as _.
    /// </summary>
    private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

    public DocumentSelectionResult SendSelectedDocuments(DocumentSelectionArgs args, Guid f2sessionId, EsdhUserInfo usr)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();
      Condition.Requires(args.ClientID, nameof(args.ClientID)).IsNotNull();
      Condition.Requires(args.DocumentNodeIds, nameof(args.DocumentNodeIds)).IsNotNull();

      // An empty selection succeeds at once, before any client lookup, document access or HTTP
      // call.
      if (args.DocumentNodeIds.Count == 0)
        return new DocumentSelectionResult { Ok = true };
      var clientValidationService = ObjectContainer.PrivaViaInstance.Resolve<IClientValidationService>();
      string message = null;
      // The message from this lookup is kept and returned as the result's Message unless a decoded
      // reply replaces it.
      var clientDefinition = clientValidationService.FindClientDefinition(args.ClientID, out message);
      if (clientDefinition == null)
        throw new UIApplicationException(_("Unknown external client '{0}' for document selection.", args.ClientID));
      if (clientDefinition.DocumentSelection == null || string.IsNullOrEmpty(clientDefinition.DocumentSelection.TargetUrl))
        throw new UIApplicationException(_("External client '{0}' has no target URL.", args.ClientID));

      var targetUrl = clientDefinition.DocumentSelection.TargetUrl;
      // A missing format means JSON, and the match below is case-sensitive, so "json" is rejected.
      var format = clientDefinition.DocumentSelection.Format ?? "JSON";

      var clientId = clientDefinition.Id;
      var outgoingDocumentSelectionArgs = new OutgoingDocumentSelectionArgs { Documents = new List<OutgoingDocumentSelectionArgs.Document>(), State = args.State };
      foreach (var docId in args.DocumentNodeIds)
      {
        // Each node is read with the calling user's access. One missing document aborts the whole
        // selection, so nothing is sent.
        var documentInfo = DocHandler.GetDocumentInfo(docId, -1, usr, false, "You do not have access to this document", false);
        if (documentInfo == null)
        {
          Logger.Debug($"Could not find the document with ID {docId}.");
          throw new UIApplicationException(_("Could not find the document"));
        }
        outgoingDocumentSelectionArgs.Documents.Add(new OutgoingDocumentSelectionArgs.Document
        {
          Id = documentInfo.NodeId,
          Title = documentInfo.Title,
          Size = documentInfo.Size,
          FileType = documentInfo.FileExtensionWithoutDot
        });
      }

      MediaType datatype;
      // The format is checked only after every document has been resolved, so an unknown format is
      // reported after all the lookups.
      if (format == "JSON")
        datatype = MediaType.ApplicationJson;
      else if (format == "XML")
        datatype = MediaType.ApplicationXml;
      else
        throw new UIApplicationException(_("Unknown output format '{0}' specified for {1}.", format, clientId));

      Logger.Debug($"Sending {args.DocumentNodeIds.Count} selected documents for '{args.ClientID}' to {targetUrl}");

      var authorizationHeader = GetAuthorizationHeader(clientDefinition.Id, clientDefinition.Secret, f2sessionId);
      var result = true;
      try
      {
        // The timeout comes from DocumentSelectionCallbackTimeout, so the default of 10 seconds
        // becomes 10000 ms. The Accept headers list JSON, application/xml and text/xml, the same
        // three types the reply codecs below handle.
        using (var response = new Request(targetUrl).ContentType(datatype).AcceptJson().AcceptXml()
          .Accept("text/xml")
          .Header("Authorization", authorizationHeader)
          .OnHeadersReady(request => request.Timeout = (int)DocumentSelectionCallbackTimeout.Value.TotalMilliseconds)
          .Post(outgoingDocumentSelectionArgs))
        {
          Logger.Debug($"Got response {response.StatusCode}.");

          // Anything outside 200–299 counts as a failure, because Ambiguous is 300, the first code
          // that is not a success.
          if (response.StatusCode < HttpStatusCode.OK || response.StatusCode >= HttpStatusCode.Ambiguous)
          {
            Logger.Warn($"Client at {targetUrl} did not return OK (got {response.StatusCode}).");
            throw new UIApplicationException(_("Document selection could not be transfered to {0}.", clientId));
          }

          // Other 2xx codes such as 204, or a 200 with an empty body, leave result true and keep
          // the lookup message.
          if (response.StatusCode == HttpStatusCode.OK && response.ContentLength != 0)
          {
            // Reply codecs are added for JSON, application/xml and text/xml, so the body decodes
            // whichever accepted type the client returns.
            response.Session.Service.CodecManager.AddJson<OutgoingDocumentSelectionResult>();
            response.Session.Service.CodecManager.AddXml<OutgoingDocumentSelectionResult>();
            response.Session.Service.CodecManager.AddXml<OutgoingDocumentSelectionResult>(MediaType.TextXml);
            var r = response.Decode<OutgoingDocumentSelectionResult>();
            if (r != null)
            {
              message = r.Message;
              result = r.Ok;
            }
          }
        }
      }
      catch (Exception ex)
      {
        // A UIApplicationException, including the one thrown above for a non-2xx status, passes
        // through unchanged. Any other error is logged with the URL and replaced by the generic
        // transfer message.
        if (ex is UIApplicationException)
          throw;
        Logger.Warn("Client at " + targetUrl + " failed with: " + ex.Message, ex);
        throw new UIApplicationException(_("Document selection could not be transfered to {0}.", clientId));
      }


      return new DocumentSelectionResult { Ok = result, Message = message };
    }

    /// <summary>
    /// Builds the payload from a fixed service URI, the current login, clientId and a five-minute
    /// lifetime, and adds the session id as a string claim. The header is signed with a key loaded
    /// from clientSecret, and that key is disposed once the header is produced.
    /// </summary>
    protected string GetAuthorizationHeader(string clientId, string clientSecret, Guid f2sessionId)
    {
      // The login comes from the current-user service, not from the EsdhUserInfo passed to
      // SendSelectedDocuments.
      string login = ObjectContainer.Instance.Resolve<Product.F2.Common.CurrentUser.ICurrentUserService>().Context.CurrentUserInfo.Login;

      var payload = JwtUtility.GenerateBasicPayload("http://privavia.com/f2/f2-service/", login, clientId, TimeSpan.FromMinutes(5));
      payload["f2sessionId"] = f2sessionId.ToString();

      using (var cryptoKey = CryptoKeyLoader.LoadKey(clientSecret))
        return JwtUtility.GenerateBearerHeader(payload, cryptoKey);
    }
  }
}
