/*
 * Builds dispatch payloads and dispatch ids for the Danish (Afsendelse) and English (Dispatch)
 * e-Boks APIs, and reads the e-Boks responses and errors. Both payload builders map the recipient,
 * title, content and attachments onto a data object and return its serialized XML. They build the
 * document identifier the same way. For errors, the response body is read once and parsed as XML
 * to find a FejlKode element. A bad request whose code is
 * ItIsNotPossibleToMakeUpdatesTheMessageHasBeenSent is reported as OkMessage; other failures are
 * logged and rethrown. DigitalMailAppSettings.UseEnglishAPI decides how the registration response
 * is parsed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using PrivaVia;
using PrivaVia.CPR;
using PrivaVia.F2.Rest.Interface.Parties;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using DigitalMail.Server.DataObjects;
using DigitalMail.Server.Interface;
using log4net;
using Content = DigitalMail.Server.DataObjects.Content;

namespace DigitalMail.Server.Handlers
{
    public class EboksHandler
    {
        protected static readonly ILog Logger = LogManager.GetLogger(typeof (EboksHandler));
        public static readonly string OkMessage = "OK!";
        public static readonly string IsRegisteredNotRegisteredMessage = "End user not registered";

        private static Uri HostUrl
        {
            // A new Uri is built from the configured setting on every access.
            get { return UriFactory.New(DigitalMailAppSettings.HostUrl, "digital mail host URL"); }
        }

        /// <summary>
        /// Under the English API, all text in the document is read as the value. Otherwise the root
        /// element must be named boolean, with no namespace. In both cases bool.Parse accepts true
        /// or false in any letter case and throws FormatException for any other text.
        /// </summary>
        public static bool GetRegisteredValue(string responseBody)
        {
            if (DigitalMailAppSettings.UseEnglishAPI)
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(responseBody);
                return bool.Parse(xmlDocument.InnerText);
            }
            else
            {
                XDocument xdoc = XDocument.Parse(responseBody);
                return bool.Parse(xdoc.Element("boolean").Value);
            }
        }

        public static void HandleWebExceptionWithResponse(WebException e, HttpWebResponse httpWebResponse, out string message)
        {
            string content;

            // Reads the response body first, because the stream can be read only once and the body
            // is needed both to check the error code and for the exception message.
            using (StreamReader reader = new StreamReader(httpWebResponse.GetResponseStream()))
            {
                content = reader.ReadToEnd();
            }

            // Only a 400 response is checked for the "already sent" code. Any other status goes
            // straight to logging and the throw.
            if (httpWebResponse.StatusCode == HttpStatusCode.BadRequest)
            {
                XDocument xdoc = DeserializeErrorCode(content);
                // ExtractErrorCode returns null when the body has no parsable FejlKode, so that
                // case also falls through to the throw.
                if (ExtractErrorCode(xdoc) == EboksErrorCode.ItIsNotPossibleToMakeUpdatesTheMessageHasBeenSent)
                {
                    Logger.Debug("Got HTTP status code 400 and eBoks error code 6001. This means the dispatch has been received by eBoks on an earlier attempt. Proceeding as if we got 200 OK");
                    // The out message is set only on this path. Every other path throws, so
                    // callers can treat OkMessage as success.
                    message = OkMessage;
                    return;
                }
            }

            Logger.Error($"WebException thrown with message: '{e.Message}', ResponseType: '{e.Response}', Status: '{httpWebResponse.StatusCode}'", e);

            if (!string.IsNullOrEmpty(content))
                Logger.Debug($"Response was: {content}");

            // The exception message is the response body when it has one, otherwise the
            // WebException message. The original exception is kept as the inner exception.
            throw new Exception(string.IsNullOrEmpty(content) ? e.Message : content, e);
        }

        public string CreateDispatchPayload(SlutbrugerIdentitet recipient, string matterId, string title, int systemId, string dialogThreadId,
            byte[] contentData, string fileFormatExtension, List<Vedhaeftning> attachments)
        {
            Logger.Debug("MatterId: " + matterId);
            Afsendelse afsendelse = new Afsendelse
            {
                AfsendelseModtager = recipient,
                MeddelelseFESDmetadata = new MeddelelseFESDmetadata
                {
                    FESDdokumentIdentifikator = Utility.PadWithZeros(systemId, 8) + "-0000-0000-0000-" + Utility.PadWithZeros(matterId, 12)
                },
                MeddelelseTraadIdentifikator = dialogThreadId,
                MeddelelseIndholdstypeIdentifikator = DigitalMailAppSettings.GetContentTypeId(systemId),
                MeddelelseTitelTekst = title,
                MeddelelseIndholdData = contentData,
                FilformatNavn = fileFormatExtension,
                VedhaeftningSamling = attachments
            };

            // Afsendelse.Serialize produces the XML request body for the Danish API.
            return afsendelse.Serialize();
        }

        public string CreateEnglishDispatchPayload(DetailedParty recipient, string matterId, string title, int systemId, string dialogThreadId,
            byte[] contentData, string fileFormatExtension, List<Attachment> attachments)
        {
            Logger.Debug("MatterId: " + matterId);
            Dispatch dispatch = new Dispatch()
            {
                DispatchRecipient = GetDispatchRecipient(recipient),
                ContentTypeId = DigitalMailAppSettings.GetContentTypeId(systemId),
                Title = title,
                Metadata = new Metadata
                {
                    DocumentID = Utility.PadWithZeros(systemId, 8) + "-0000-0000-0000-" + Utility.PadWithZeros(matterId, 12)
                },
                Content = GetContent(contentData, fileFormatExtension),
                AttachmentList = attachments
            };

            return dispatch.Serialize();
        }

        private DispatchRecipient GetDispatchRecipient(DetailedParty recipient)
        {
            // The hyphen is stripped before the length test, so "010203-1234" becomes "0102031234"
            // (10 characters) and gets type "P". An 8-character number gets "V".
            string cpr = CPRUtility.StripCPRHyphen(recipient.CVRCPR);

            return new DispatchRecipient()
            {
                Id = cpr,
                Type = cpr.Length == 10 ? "P" : "V",
                Nationality = recipient.CountryCode
            };
        }

        private Content GetContent(byte[] contentData, string fileFormatExtension)
        {
            return new Content
            {
                Data = contentData,
                FileExtension = fileFormatExtension
            };
        }

        public static EboksErrorCode? ExtractErrorCode(XDocument xdoc)
        {
            if (xdoc == null) return null;

            // Searches the whole document for the first FejlKode element in namespace
            // urn:oio:dkal:1.0.0. Elements with that name in another namespace are ignored.
            XElement node = xdoc.Descendants("{urn:oio:dkal:1.0.0}FejlKode").FirstOrDefault();
            if (node == null) return null;

            EboksErrorCode result;

            // Enum.TryParse accepts a member name or a numeric string. A number that no member
            // defines still parses, while any other text gives null.
            return Enum.TryParse(node.Value, out result) ? result : (EboksErrorCode?) null;
        }

        public static XDocument DeserializeErrorCode(string xml)
        {
            // Throws for a null or empty string before parsing, so the caller must pass a
            // non-empty body.
            xml.Requires(nameof(xml)).IsNotNullOrEmpty();

            try
            {
                return XDocument.Parse(xml);
            }
            catch (XmlException e)
            {
                // Malformed XML is logged at debug level and turned into null, which
                // ExtractErrorCode then maps to null.
                Logger.Debug(e.Message, e);
                return null;
            }
        }

        public static string CreateDanishDispatchId(DigitalMailConfiguration configuration, int authorityId, long dossierDocumentNumber)
        {
            // The segments are joined with hyphens, and the prefix segment is inserted only when
            // it has non-whitespace text. With authority 12 and document 345, the result is
            // "<system>-12-345", or "<system>-ABC-12-345" with prefix ABC.
            return String.IsNullOrWhiteSpace(configuration.DispatchIdPrefix)
                ? $"{Utility.PadWithZeros(configuration.SystemId, 6)}-{authorityId}-{dossierDocumentNumber}"
                : $"{Utility.PadWithZeros(configuration.SystemId, 6)}-{configuration.DispatchIdPrefix}-{authorityId}-{dossierDocumentNumber}";
        }

        public static string CreateEnglishDispatchId(DigitalMailConfiguration configuration, int authorityId, long dossierDocumentNumber,
            int organizationDocSearchId)
        {
            string clientIdForProxy = DigitalMailAppSettings.GetClientIdForProxy(organizationDocSearchId);

            // With no proxy client id, the prefix follows the system id directly and X separates
            // the other parts. With prefix P, authority 12 and document 345, the result is
            // "<system>PX12X345".
            if (clientIdForProxy == null)
                return $"{Utility.PadWithZeros(configuration.SystemId, 6)}{configuration.DispatchIdPrefix}X{authorityId}X{dossierDocumentNumber}";

            return
                $"{Utility.PadWithZeros(configuration.SystemId, 6)}{clientIdForProxy}X{configuration.DispatchIdPrefix}X{authorityId}X{dossierDocumentNumber}";
        }

        private static void LogWebException(WebException e, out string message)
        {
            // Same as GetWebExceptionMessage, but it also logs at warning level.
            HandleWebException(e, out message, true);
        }

        public static string GetWebExceptionMessage(WebException e)
        {
            string message;
            HandleWebException(e, out message, false);

            return message;
        }

        /// <summary>
        /// Reads the response body when there is one; this uses up the response stream. A missing
        /// or whitespace-only body falls back to the exception's own message. doLog controls only
        /// whether a warning is written, not which message is returned.
        /// </summary>
        private static void HandleWebException(WebException e, out string message, bool doLog = false)
        {
            string content = null;

            if (e.Response != null)
            {
                using (StreamReader reader = new StreamReader(e.Response.GetResponseStream()))
                {
                    content = reader.ReadToEnd();
                }
            }

            if (string.IsNullOrWhiteSpace(content))
            {
                if (doLog)
                    Logger.Warn(e.Message, e);
                message = e.Message;
            }
            else
            {
                if (doLog)
                    Logger.Warn(content, e);
                message = content;
            }
        }
    }
}
