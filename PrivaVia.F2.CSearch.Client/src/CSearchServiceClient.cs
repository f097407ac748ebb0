/*
 * Calls a remote search service over HTTP and turns its JSON replies into result objects. Each
 * public method builds a relative URI, attaches a session id header, an authorization token header
 * or a token query parameter, and sends the request through one HttpClient shared by all
 * instances. GetValue then checks the status and reads the JSON body. POST calls serialize their
 * argument as JSON and carry the session id on the content headers, while GET calls put inputs in
 * the query string and the session id on the request headers. The first instance constructed fixes
 * the base address.
 */
using PrivaVia.F2.CSearch.Common;
using Microsoft.AspNetCore.WebUtilities;
using System.Net.Http;
using System.Net.Http.Json;

namespace PrivaVia.F2.CSearch.Client;

public interface ICSearchServiceClient
{
    Task<SearchResultsDTO> SearchAsync(Guid sessionId, SearchArgs args);
    Task<SearchResultsDTO> SearchAsync(Guid sessionId, string query, int page, int pageSize);
    Task<SearchResultsDTO> SearchAsync(string authorizationToken, SearchArgs args);
    Task<AvailableFacetsDTO> GetAvailableFacetsAsync(Guid sessionId);
    Task<IndexFieldsDTO> GetIndexFieldsAsync(Guid sessionId);
    Task<ParseResultsDTO> ParseSearchStringAsync(Guid sessionId, string searchString);
    Task<AutoCompleterSuggestionsDTO> GetSuggestionsForAutoCompleterAsync(Guid sessionId, GetSuggestionsForAutoCompleterArgs args);
    Task<bool> AutoSuggestEnabledAsync(Guid sessionId);
    Task<AutoSuggestDTO> AutoSuggestAsync(Guid sessionId, string query);
    Task<ExtractedDossierNodeIdsDTO> ExtractDossierNodeIdsAsync(Guid sessionId, ExtractDossierNodeIdsArgs args);
    Task<SynonymDescriptionDTO> DescribeSynonymsForSearchAsync(Guid sessionId, SearchArgs args);
    Task<FileTextContentDTO> GetFileTextContentAsync(long documentId, string token);
}

public class CSearchServiceClient : ICSearchServiceClient
{
    /// <summary>
    /// Static, so every instance and every call shares one client, its base address and its JSON
    /// accept header.
    /// </summary>
    private static readonly HttpClient client = new HttpClient() { DefaultRequestHeaders = { { "accept", "application/json" } } };

    public CSearchServiceClient(ICSearchConfiguration configuration) : this(configuration.CSearchServiceAddress) { }
    public CSearchServiceClient(string cSearchServiceAddress)
    {
        // Only a construction that finds BaseAddress still null sets it, so addresses passed to
        // later instances are not applied.
        if (client.BaseAddress == null)
        {
            if (string.IsNullOrWhiteSpace(cSearchServiceAddress)) throw new ApplicationException("No URL defined for cSearch service.");
            client.BaseAddress = new Uri(cSearchServiceAddress.TrimEnd('/') + "/");
        }
    }

    public async Task<SearchResultsDTO> SearchAsync(Guid sessionId, SearchArgs args)
    {
        var response = await client.PostAsync("search", ToJsonWithSessionIdHeader(args, sessionId));
        return await GetValue<SearchResultsDTO>(response);
    }

    /// <summary>
    /// For query "tax", page 2 and pagesize 20, the request URI is
    /// "search?q=tax&amp;page=2&amp;pagesize=20", with the values URL-encoded by QueryHelpers.
    /// </summary>
    public async Task<SearchResultsDTO> SearchAsync(Guid sessionId, string query, int page, int pagesize)
    {
        var queryString = new Dictionary<string, string>
        {
            { "q", query },
            { "page", page.ToString() },
            { "pagesize", pagesize.ToString() }
        };
        var request = GetRequest(QueryHelpers.AddQueryString("search", queryString), sessionId);
        var response = await client.SendAsync(request);
        return await GetValue<SearchResultsDTO>(response);
    }

    /// <summary>
    /// Unlike the session-based overloads, this sends no session id and puts the token in a header
    /// on the JSON content.
    /// </summary>
    public async Task<SearchResultsDTO> SearchAsync(string authorizationToken, SearchArgs args)
    {
        var content = JsonContent.Create(args);
        content.Headers.Add("CSearchAuthorizationToken", authorizationToken);
        var response = await client.PostAsync("searchwithtoken", content);
        return await GetValue<SearchResultsDTO>(response);
    }

    public async Task<AvailableFacetsDTO> GetAvailableFacetsAsync(Guid sessionId)
    {
        var response = await client.SendAsync(GetRequest("facets", sessionId));
        return await GetValue<AvailableFacetsDTO>(response);
    }

    public async Task<IndexFieldsDTO> GetIndexFieldsAsync(Guid sessionId)
    {
        var response = await client.SendAsync(GetRequest("indexfields", sessionId));
        return await GetValue<IndexFieldsDTO>(response);
    }

    public async Task<ParseResultsDTO> ParseSearchStringAsync(Guid sessionId, string searchString)
    {
        var request = GetRequest(QueryHelpers.AddQueryString("parsequery", "query", searchString), sessionId);
        var response = await client.SendAsync(request);
        return await GetValue<ParseResultsDTO>(response);
    }

    public async Task<AutoCompleterSuggestionsDTO> GetSuggestionsForAutoCompleterAsync(Guid sessionId, GetSuggestionsForAutoCompleterArgs args)
    {
        var queryString = new Dictionary<string, string>
        {
            { "query", args.SearchText }
        };
        // The maxHits parameter is sent only when set, so MaxHits of 10 gives
        // "autocompletersuggestions?query=...&maxHits=10" and a null MaxHits leaves it out.
        if (args.MaxHits.HasValue) queryString["maxHits"] = args.MaxHits.Value.ToString();
        var request = GetRequest(QueryHelpers.AddQueryString("autocompletersuggestions", queryString), sessionId);
        var response = await client.SendAsync(request);
        return await GetValue<AutoCompleterSuggestionsDTO>(response);
    }

    public async Task<bool> AutoSuggestEnabledAsync(Guid sessionId)
    {
        var response = await client.SendAsync(GetRequest("suggestionsenabled", sessionId));
        // The body is read as a bare JSON boolean.
        return await GetValue<bool>(response);
    }

    public async Task<AutoSuggestDTO> AutoSuggestAsync(Guid sessionId, string query)
    {
        var request = GetRequest(QueryHelpers.AddQueryString("suggestions", "query", query), sessionId);
        var response = await client.SendAsync(request);
        return await GetValue<AutoSuggestDTO>(response);
    }

    public async Task<ExtractedDossierNodeIdsDTO> ExtractDossierNodeIdsAsync(Guid sessionId, ExtractDossierNodeIdsArgs args)
    {
        var response = await client.PostAsync("dossiernodeids", ToJsonWithSessionIdHeader(args, sessionId));
        return await GetValue<ExtractedDossierNodeIdsDTO>(response);
    }

    public async Task<SynonymDescriptionDTO> DescribeSynonymsForSearchAsync(Guid sessionId, SearchArgs args)
    {
        var response = await client.PostAsync("synonyms", ToJsonWithSessionIdHeader(args, sessionId));
        return await GetValue<SynonymDescriptionDTO>(response);
    }

    /// <summary>
    /// No session id header is sent here, and the token travels in the query string instead of a
    /// header.
    /// </summary>
    public async Task<FileTextContentDTO> GetFileTextContentAsync(long documentId, string token)
    {
        var queryString = new Dictionary<string, string>
        {
            { "documentid", documentId.ToString() },
            { "token", token }
        };
        var requestUri = QueryHelpers.AddQueryString("textcontent", queryString);
        var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
        var response = await client.SendAsync(request);
        return await GetValue<FileTextContentDTO>(response);
    }

    /// <summary>
    /// Takes the HttpHeaders base type so it can write to both content headers for POST calls and
    /// request headers for GET calls.
    /// </summary>
    private void AddSessionIdHeader(System.Net.Http.Headers.HttpHeaders headers, Guid sessionId)
    {
        headers.Add("CSearchSessionId", sessionId.ToString());
    }

    private JsonContent ToJsonWithSessionIdHeader<T>(T value, Guid sessionId)
    {
        var content = JsonContent.Create(value);
        AddSessionIdHeader(content.Headers, sessionId);
        return content;
    }

    private HttpRequestMessage GetRequest(string requestUri, Guid sessionId)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
        AddSessionIdHeader(request.Headers, sessionId);
        return request;
    }

    private async Task<T> GetValue<T>(HttpResponseMessage response)
    {
        // A 422 status is checked before EnsureSuccessStatusCode so that it surfaces as
        // ParseErrorException, while any other non-success status throws HttpRequestException.
        if (response.StatusCode == (System.Net.HttpStatusCode)422) throw new PrivaVia.F2.CSearch.Common.ParseErrorException();
        response.EnsureSuccessStatusCode();
        // A body of JSON null gives the default of T, so reference results can be null.
        return await response.Content.ReadFromJsonAsync<T>();
    }

}
