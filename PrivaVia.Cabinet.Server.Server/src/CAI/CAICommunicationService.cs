/*
 * Sends F2 AI Assistant requests as JSON POSTs to the configured CAI service and turns the replies
 * into DTOs. A prompt may contain placeholders of the form @(TextContentNodeId1234). Each one is
 * replaced with that document's text, fetched from the CSearch service and cut to a per-document
 * share of the maximum prompt length. Each call builds the URI from the base URL, provider and
 * target, then serializes the args, sends them over one shared static HttpClient and deserializes
 * the reply. Transport, timeout and status failures are rethrown as localized
 * InvalidOperationExceptions. Full requests are also written to a dedicated AI assistant log with
 * user, prompt, documents, duration and response or error chain.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;

using PrivaVia.Cabinet.Server.Server.CAI.Models;
using PrivaVia.Cabinet.Server.Server.CSearch;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.CSearch.Client;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common.CAI;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.StringUtility;
using PrivaVia.Tasks;
using PrivaVia.Utility;
using Newtonsoft.Json;
using OutputManager.Messages;

namespace PrivaVia.Cabinet.Server.Server.CAI;
public class CAICommunicationService : ICAICommunicationService
{
    /// <summary>
    /// Normal diagnostic logger; the second logger below gets the structured per-request details
    /// and failure records.
    /// </summary>
    private static readonly ILog Logger = LogManager.GetLogger(typeof(CAICommunicationService));
    private static readonly ILog F2AIAssistantLogger = LogManager.GetLogger("F2AIAssistantLogger");
    /// <summary>
    /// Localization shortcut; every user-facing exception message below is passed through it with
    /// format arguments.
    /// </summary>
    private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

    private ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
    private static string CAIBaseUri => CAIAppSettings.CAIServiceUrl;
    private static AIProviderType CAIProvider => CAIAppSettings.CAIProvider;

    public AIPollStreamingDTO PollStreaming(CAIPollStreamingArgs args, string target)
    {
        var targetUri = GetRequestUri(target);
        try
        {
            var request = GetRequest(args, targetUri);
            // Polls can be frequent, so false suppresses the "Sending request" debug line for each
            // poll.
            var response = GetResponse(request, false);
            var pollResult = GetResult<AIPollStreamingDTO>(response);
            // Only a completed poll is logged, so in-progress polls leave no debug trace.
            if (pollResult.IsComplete) 
                Logger.Debug($"CAI poll streaming completed for user {CurrentUserService.Context?.CurrentUserInfo?.LoginDescription}.");
            return pollResult;
        }
        catch (Exception ex)
        {
            F2AIAssistantLogger.Error($"Failed polling for conversionId {args.ConversationId} due to an error", ex);
            throw;
        }
    }
    public void StopStreaming(CAIStopStreamingArgs args, string target)
    {
        var targetUri = GetRequestUri(target);
        try
        {
            var request = GetRequest(args, targetUri);
            // The reply body is not read; GetResponse still throws on transport failure or
            // timeout.
            GetResponse(request);
        }
        catch (Exception ex)
        {
            F2AIAssistantLogger.Error($"Failed stopping streaming for conversionId {args.ConversationId} due to an error", ex);
            throw;
        }
    }
    public TDTO HandleCAIRequest<TArgs, TDTO>(TArgs args, string target, AIPromptDTO promptDTO = null)
        where TArgs : AIBaseArgs
        where TDTO : AIBaseDTO
    {
        var timer = Stopwatch.StartNew();
        // The unexpanded prompt is kept because args.Prompt is overwritten below, and WriteToLog
        // compares the two.
        var rawPrompt = args.Prompt;
        var targetUri = GetRequestUri(target);
        List<CAIDocumentParameterInfo> documentParameters = null;
        try
        {
            // The limit is checked against the raw prompt, placeholders included, before any
            // document text is inserted. This guarantees the space left for documents in
            // ExpandDocumentContentParameters is never negative.
            if (args.Prompt.Length > CAIAppSettings.CAIMaxPromptLength)
                throw new ValidationException(_("The prompt for F2 AI Assistant is too long. The maximum length is set to {0}. Shorten the prompt or adjust the setting {1}.", CAIAppSettings.CAIMaxPromptLength, CAIAppSettings.CAIMaxPromptLength.AppSettingKey));

            // Expand sources if any
            (var expandedPrompt, documentParameters) = ExpandDocumentContentParameters(args.Prompt);
            // This mutates the caller's args object, so after this line the caller sees the
            // expanded prompt.
            args.Prompt = expandedPrompt;
            

            // Get request to CAI service
            var request = GetRequest(args, targetUri);
            var response = GetResponse(request);
            var result = GetResult<TDTO>(response);
            // A null response stays null, which WriteToLog then treats as the error case.
            result.Response = result.Response?.Trim();

            // Null unless at least one inserted document was truncated.
            result.WarningMessage = WarningForTruncatedDocument(documentParameters);

            WriteToLog(rawPrompt, args.Prompt, target, targetUri, timer.ElapsedMilliseconds, documentParameters, result.Response, result.ConversationId, result.RequestId, default, promptDTO);

            return result;
        }
        catch (Exception ex)
        {
            // If the failure came before expansion finished, args.Prompt is still the raw prompt
            // and documentParameters may be null.
            WriteToLog(rawPrompt, args.Prompt, target, targetUri, timer.ElapsedMilliseconds, documentParameters, null, default, default, ex, promptDTO);
            throw;
        }
        finally
        {
            // Elapsed time is read for the log before this runs, so stopping here only ends the
            // measurement on every path.
            timer.Stop();
        }
    }
    private string WarningForTruncatedDocument(List<CAIDocumentParameterInfo> documentParameters)
    {
        // Only the first truncated document is named, even if several were cut.
        var firstTruncatedDocument = documentParameters?.FirstOrDefault(p => p.Truncated);
        if (firstTruncatedDocument != null)
            return _("The document '{0}' contains too much text. F2 AI Assistant has only processed the first part of the document.", firstTruncatedDocument.DocumentTitle);
        return null;
    }
    private void WriteToLog(string rawPrompt, string expandedPrompt, string target, Uri uri, long elapsedMilliseconds, List<CAIDocumentParameterInfo> documentParameters, string response, Guid? conversationId, Guid? requestId, Exception error, AIPromptDTO promptDTO)
    {
        // True when promptDTO is null or not standard. Only such custom prompts get their full
        // text written to the log.
        var isCustomPrompt = promptDTO is not { IsStandard: true };
        // Assumes a current user context exists; a null context or user info throws here, also
        // from the catch path of HandleCAIRequest.
        var staffId = CurrentUserService.Context.CurrentUserInfo.StaffId;
        var loginDescription = CurrentUserService.Context.CurrentUserInfo.LoginDescription;
        List<(string, string)> keyValue =
            [
                ("User", $"{staffId}, {loginDescription}"),
                ("Endpoint", uri.ToString()),
                ("PromptLength", expandedPrompt.Length.ToString())
            ];
        if (isCustomPrompt)
        {
            keyValue.Add(("Prompt", TruncateForLog(expandedPrompt)));
            // Raw prompt details are added only when placeholder expansion changed the text.
            if (expandedPrompt != rawPrompt)
            {
                keyValue.Add(("RawPromptLength", rawPrompt.Length.ToString()));
                keyValue.Add(("RawPrompt", TruncateForLog(rawPrompt)));
            }
        }
        if (conversationId.HasValue) keyValue.Add(("ConversationId", conversationId.ToString()));
        if (conversationId.HasValue) keyValue.Add(("RequestId", requestId.ToString()));
        if (promptDTO != null) keyValue.Add(("ExternalId", promptDTO.ExternalId));
        if (documentParameters != null && documentParameters.Any())
        {
            // Produces one indented line per document, e.g. "NodeId=42 TextLength=5300
            // Title=Report.pdf", where the title and extension are joined directly.
            var includedDocuments = string.Join(Environment.NewLine + "    ", documentParameters.Select(p => $"NodeId={p.DocumentNodeId} TextLength={p.TextLength} Title={p.DocumentTitle}{p.FileExtension}"));
            keyValue.Add(("IncludedDocuments", includedDocuments));
        }

        keyValue.Add(("Duration", $"{elapsedMilliseconds} ms"));

        // A null response is taken to mean failure, so the error chain is logged instead.
        if (response != null)
        {
            keyValue.Add(("ResponseLength", response.Length.ToString()));
            keyValue.Add(("Response", TruncateForLog(response)));
        }
        else
        {
            var detailedErrorMessage = new StringBuilder();
            // Walks the InnerException chain into one line, e.g. "Outer message--> Inner message".
            while (error != null)
            {
                if (detailedErrorMessage.Length > 0) detailedErrorMessage.Append("--> ");
                detailedErrorMessage.Append(error.Message);
                error = error.InnerException;
            }

            keyValue.Add(("Error", detailedErrorMessage.ToString()));
        }

        F2AIAssistantLogger.DebugFormat("Handled {0} request. Details:{1}  {2}",
                           target,
                           Environment.NewLine,
                           string.Join(Environment.NewLine + "  ",
                               keyValue.Select(kv => kv.Item1 + ": " + kv.Item2)));
    }

    internal static string TruncateForLog(string s)
    {
        s = s ?? string.Empty;
        // Caps logged text at 2000 characters via the StringUtility Truncate helper with an "..."
        // marker. Newlines become two spaces so each key/value entry stays on a single log line.
        return StringUtility.Utility.Truncate(s, 2000, "...").Replace("\r\n", "  ").Replace("\n", "  ");
    }

    /// <summary>
    /// One static client is shared by all instances and calls, so its timeout is read from settings
    /// once, when the type is initialized.
    /// </summary>
    private static HttpClient httpClient { get; } = new HttpClient { Timeout = CAIAppSettings.CAIServiceTimeout };

    /// <summary>
    /// The URL has the form "{CAIServiceUrl}/{provider enum name}/{target}" and is rebuilt on each
    /// call, so the settings are re-read every time.
    /// </summary>
    private Uri GetRequestUri(string target) => new ($"{CAIBaseUri}/{CAIProvider}/{target}");
    private HttpRequestMessage GetRequest<TArgs>(TArgs args, Uri uri)
        where TArgs : class
    {
        try
        {
            // Any serialization failure is wrapped so callers see a single
            // InvalidOperationException type.
            var jsonString = JsonConvert.SerializeObject(args);
            return new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = uri,
                Content = new StringContent(jsonString, Encoding.UTF8, "application/json")
            };
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException("Serialization exception", ex);
        }
    }
    private static HttpResponseMessage GetResponse(HttpRequestMessage request, bool logRequest = true)
    {
        if (logRequest) Logger.Debug($"Sending request to {request.RequestUri}");
        // SendAsync runs on a thread-pool thread and the caller blocks until it finishes, giving
        // synchronous callers a plain result.
        var httpTask = Task.Run(() => httpClient.SendAsync(request));
        try
        {
            return httpTask.GetAwaiter().GetResult();
        }
        catch (TaskCanceledException ex)
        {
            throw new InvalidOperationException(
                _("The F2 AI Assistant could not process your request in time. This can be caused by a slow network connection, a request that was too complex or that the server is busy. Please try again later."), ex);
        }
        catch (Exception e)
        {
            throw TryAgainException(e);
        }
    }

    private static Exception TryAgainException(Exception e)
    {
        return new InvalidOperationException(
            _("The F2 AI Assistant service is not available at the moment. Our technical team is working on fixing the problem. Please try again later."), e);
    }

    private static TDTO GetResult<TDTO>(HttpResponseMessage response) where TDTO : class
    {
        // Non-success status codes are reported with the generic "try again" message; the response
        // text (status and headers) goes in as the inner exception.
        if (!response.IsSuccessStatusCode) throw TryAgainException(new InvalidOperationException(response.ToString()));
        
        Task<string> task = response.Content.ReadAsStringAsync();
        // This wait is outside the try, so a failure while reading the body is not converted into
        // the serialization exception.
        task.Wait();
        try
        {
            var dto = JsonConvert.DeserializeObject<TDTO>(task.Result);
            return dto;
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException("Serialization exception", ex);
        }
    }

    private PrivaVia.F2.CSearch.Client.CSearchServiceClient CSearchServiceClient { get; }
        = new CSearchServiceClient(CSearchAppSettings.ServiceUrl);
    /// <summary>
    /// Captures only the digits after TextContentNodeId, so a placeholder with non-digit characters
    /// is left in the prompt unchanged.
    /// </summary>
    private readonly Regex textContentParameterRegex = new Regex($"@\\(TextContentNodeId(?<nodeid>[0-9]+)\\)");

    /// <summary>
    /// Expands document content parameters in the prompt.
    /// </summary>
    /// <remarks>
    /// The document content parameters are in the format @(TextContentNodeId1234). The parameter 
    /// is replaced with the text content of the document with the specified node id.
    /// </remarks>
    private (string, List<CAIDocumentParameterInfo>) ExpandDocumentContentParameters(string prompt)
    {
        // Every match counts, so the same node id used twice is fetched twice and takes two shares
        // of the space.
        var availableParameterCount = textContentParameterRegex.Matches(prompt).Count;
        if (availableParameterCount == 0) return (prompt, null);
        // Max length for all documents is the max length for the prompt minus the length of the text after 
        //  replacing the document content parameters divided by the number of document content parameters
        var originalPromptLength = textContentParameterRegex.Replace(prompt, string.Empty).Length;
        // Example: max length 10000, remaining text 1000, three placeholders gives (10000 - 1000)
        // / 3 = 3000 characters per document. Integer division drops any remainder, and the result
        // is never negative because of the earlier length check.
        var maxLengthPerDocument = (CAIAppSettings.CAIMaxPromptLength - originalPromptLength) / availableParameterCount;
        List<CAIDocumentParameterInfo> parameters = [];
        var expandedPrompt = textContentParameterRegex.Replace(prompt, m =>
        {
            // Only digits can match. A number too large for long makes long.Parse throw an
            // OverflowException, which HandleCAIRequest logs and rethrows.
            var documentNodeid = long.Parse(m.Groups["nodeid"].Value);
            var documentParameterInfo = GetDocumentTextForPrompt(documentNodeid, maxLengthPerDocument);
            // Entries are added in placeholder order, which is the order later used for logging
            // and the truncation warning.
            parameters.Add(documentParameterInfo);
            return documentParameterInfo.Text;
        });

        return (expandedPrompt, parameters);
    }

    private CAIDocumentParameterInfo GetDocumentTextForPrompt(long documentNodeId, int maxLengthPerDocument)
    {
        var document = DocHandler.GetDocumentInfo(documentNodeId, -1, CurrentUserService.Context.CurrentUserInfo);
        var documentText = GetTextContentFromCSearch(document);
        var textLength = documentText.Length;
        // The original length is kept in the info even after cutting, so the log shows how much
        // text the document really had.
        var truncated = textLength > maxLengthPerDocument;
        // Keeps the first maxLengthPerDocument characters; a share of zero inserts empty text and
        // marks the document truncated.
        if (truncated) documentText = documentText.Substring(0, maxLengthPerDocument);

        return new CAIDocumentParameterInfo(document, documentText, truncated, textLength);
    }
    private string GetTextContentFromCSearch(PrivaVia.Product.F2.Common.Document document)
    {
        PrivaVia.F2.CSearch.Common.FileTextContentDTO textContent = null;
        try
        {
            // Runs the async CSearch call synchronously; the authorization token is derived from
            // the same document id.
            textContent = TaskUtils.ExecuteSingleThreaded(()
                    => CSearchServiceClient.GetFileTextContentAsync(document.DocumentId, CSearchService.GetAuthorizationMacaroon(document.DocumentId)));
        }
        catch (Exception ex)
        {
            // Any fetch failure, including a network error, becomes one localized message, with
            // the cause kept as the inner exception.
            throw new InvalidOperationException(
                _("The F2 AI Assistant service was not able to extract the text from the selected document. Please try again later."), ex);
        }
        
        // A null result or any status other than Ok ends in the same exception as a failed fetch,
        // so a document without extractable text fails the whole request.
        if (textContent?.Status == PrivaVia.F2.CSearch.Common.FileTextContentDTO.StatusType.Ok)
        {
            Logger.DebugFormat("Found text content for document with node id {0}", document.NodeId);
            return textContent.Text;
        }

        Logger.DebugFormat("No text content found for document with node id {0}", document.NodeId);
        throw new InvalidOperationException(_("The F2 AI Assistant service was not able to extract the text from the selected document. Please try again later."));
    }
}
