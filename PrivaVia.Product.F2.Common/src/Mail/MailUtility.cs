using System;
using System.Text;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Mail
{
   public class MailUtility
   {
      public static string GetReplyOrForwardContent(IHtmlMailHeaderMetadata metaData, string replyDossierTemplate,
                                                      string editorStyle, string contentStr,
                                                      string signatureBody, bool isHtml, Encoding encoding = null)
      {
         // The dossier template goes in front of the built header table.
         var headerStr = HtmlMailHeader.BuildHeaderTable(metaData, false);

         headerStr = replyDossierTemplate + headerStr;

         // Signature markers are removed from the quoted content, so that only the one in the
         // header can be filled in.
         if (contentStr.Contains("<!--signature-->"))
            contentStr = contentStr.Replace("<!--signature-->", "");   // we must remove it from our contents, it should only exist on our header (where we can put it if needed) 

         // The marker is replaced with the signature when one is given. Otherwise it is removed.
         if (headerStr.Contains("<!--signature-->") && signatureBody != null) // This is a magic comment to add our signature body on the next line
            headerStr = headerStr.Replace("<!--signature-->", signatureBody);
         else
            headerStr = headerStr.Replace("<!--signature-->", ""); // No signature given, we want this magic comment to stay in the body as empty

         return HtmlUtil.FixHtmlAndAddHtmlPrefix(contentStr, isHtml, headerStr, editorStyle, encoding);
      }

      /// <summary>
      /// Determine if a document type is acceptable for inclusion in a legal mail
      /// </summary>
      public static bool IsLegalMailAttachmentType(F2DocumentType docType)
      {
         // Dossier documents and secure e-mail wrappers are refused. Every other type is allowed.
         switch (docType)
         {
            case F2DocumentType.DossierDocument:
               return false;
            case F2DocumentType.SecureEmailWrapper:
               return false;
            default:
               return true;
         }
      }

      public static CanResult ReplyOrForwardWithQuickMailAreAllowedOnReceivedDossier(F2Dossier receivedDossier)
      {
         // Only the listed dossier types allow reply or forward. Any other type gives a failure
         // result with this message.
         if (receivedDossier.DossierType != DossierTypes.DraftDossier 
             && receivedDossier.DossierType != DossierTypes.ReceivedMail 
             && receivedDossier.DossierType != DossierTypes.SendMail 
             && receivedDossier.DossierType != DossierTypes.LockedDossier
             && receivedDossier.DossierType != DossierTypes.NotSendViaF2)
         {
            return CanResult.Failure("You can not reply or forward emails of type Digital mail, Output manager, M4-mail or BOM via Simple emails.");
         }

         return CanResult.Success;
      }
   }
}
