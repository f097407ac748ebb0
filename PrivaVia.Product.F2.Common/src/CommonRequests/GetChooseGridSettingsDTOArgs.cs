using PrivaVia.Product.F2.Common.FolderTrees;
using PrivaVia.Product.F2.Common.MeetingOrganizer;
using PrivaVia.Product.F2.Common.SavedSearches;

namespace PrivaVia.Product.F2.Common.CommonRequests
{
  /// <summary>
  /// Which saved searches, folders and meeting forums ChooseGridSettingsDTO lists.
  /// </summary>
  public class GetChooseGridSettingsDTOArgs
  {
    public GetClientSavedSearchesArgs SavedSearchesArgs { get; set; }
    public GetFoldersTreeArgs FoldersArgs { get; set; }
    public GetMeetingForumsArgs MeetingForumsArgs { get; set; }
  }
}
