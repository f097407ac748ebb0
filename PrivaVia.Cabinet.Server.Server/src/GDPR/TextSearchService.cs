using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using PrivaVia.F2.CSearch.Client;
using PrivaVia.F2.CSearch.Common;
using PrivaVia.Product.F2.Common.GDPR;
using PrivaVia.Tasks;
using PrivaVia.Utility;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.GDPR
{
	/// <summary>
	/// Runs a phrase search against the full-text service, restricted by the caller's access
	/// control and object-type facets.
	/// </summary>
	public class TextSearchService : ITextSearchService
  {    
    private ICSearchServiceClient CSearchServiceClient { get; }

    public TextSearchService()
    {
      CSearchServiceClient = new CSearchServiceClient(PrivaVia.Cabinet.Server.Server.CSearch.CSearchAppSettings.ServiceUrl);
    }

    public TextSearchDTO Search(TextSearchArgs args)
    {
      //Hack: Kind of a hack to avoid async calls bubbling up
      //Async/await inconsistencies is a rather known problem in .NET apparently:
      //https://github.com/dotnet/coreclr/issues/8385#issuecomment-247937586

      var searchHits = TaskUtils.ExecuteSingleThreaded(()=> FindWithCSearch(args));
      return new TextSearchDTO { SearchHits = searchHits};
    }
    /// <summary>
    /// Returns the hits in page order, with the first page first.
    /// </summary>
    private async Task<List<SearchHitDTO>> FindWithCSearch(TextSearchArgs args)
    {

      var searchArgs = new SearchArgs
      {
        Highligting = new SearchArgs.HighlighterSettings
        {
          ContentFragmentLength = 60
        }
      };

      // The caller's single flag turns highlighting on or off for title and content together.
      searchArgs.Highligting.HighlightTitle = searchArgs.Highligting.HighlightContent = args.HighlightResult;
      // With no limit given, 100 is used only as the page size; all pages are still fetched below.
      searchArgs.PageSize = args.MaxSearchResults.HasValue ? args.MaxSearchResults.Value : 100;
      searchArgs.IncludeFacetsInResult = false; 
      searchArgs.MaxFieldContentLength = 120; 
      searchArgs.SaveSearchForAutoSuggest = false; 
      searchArgs.AccessControl = args.AccessControl;     
      
      // Do not filter on Public, because that index cannot contain GdprCategories. It would be easier to
      // simply not set this at all but there is a bug in CSearch that acutally include "Normal" documents
      // if no ObjectTypeFacet value is provided.
      var objectTypeFacet = new SelectedFacetDTO
      {
        Id = "Objecttype",
        SelectedFacetValues = Enum.GetValues(typeof(TextSearchFacets)).Cast<TextSearchFacets>()
          .Where(flag => flag != 0 && args.SearchFacets.HasFlag(flag))
          .Select(flag => flag.ToString())
          .ToList()
      };

      searchArgs.SelectedFacets = new SelectedFacetsDTO { SelectedFacets = new List<SelectedFacetDTO> { objectTypeFacet } };

      //Note: The apostrophes are to indicate that is a phrase match. See documentation of SearchString property of SearchArgs
      searchArgs.SearchString = "\"" + args.SearchText + "\"";

      var hits = new List<SearchHitDTO>();

      string authorizationToken = PrivaVia.Cabinet.Server.Server.CSearch.CSearchService.GetAuthorizationTokenForF2Service(args.SessionGuid);

      //Note: Using the HTTP(!!!) client
      var initialResult = await CSearchServiceClient.SearchAsync(authorizationToken, searchArgs);

      hits.AddRange(initialResult.Hits);

      // A caller-given limit means only the first page is returned, so that page size is the hit
      // cap. Without a limit, every page is collected.
      if (args.MaxSearchResults.HasValue)
        return hits;      

      // Page 1 was fetched above, so paging starts at 2. If NumberOfPages is 0 or 1, the loop
      // never runs.
      for (int i = 2; i <= initialResult.NumberOfPages; i++)
      {
        // The same searchArgs object is reused for each page, so only the page number changes
        // between requests.
        searchArgs.CurrentPageNumber = i;

        // A fresh authorization token is requested for every page rather than reusing the first
        // one.
        authorizationToken = PrivaVia.Cabinet.Server.Server.CSearch.CSearchService.GetAuthorizationTokenForF2Service(args.SessionGuid);
        var searchResult = await CSearchServiceClient.SearchAsync(authorizationToken, searchArgs);

        hits.AddRange(searchResult.Hits);
      }

      return hits;
    }

  }
}
