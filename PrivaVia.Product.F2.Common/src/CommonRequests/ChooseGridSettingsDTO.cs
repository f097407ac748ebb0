using System.Collections.Generic;
using PrivaVia.Product.F2.Common.MeetingOrganizer;

namespace PrivaVia.Product.F2.Common.CommonRequests
{
  /// <summary>
  /// What a grid's settings can be taken from: the saved searches, the folders, the meeting forums
  /// and the other grids with settings.
  /// </summary>
  public class ChooseGridSettingsDTO
  {
    public SavedSearchCollection SavedSearches { get; set; }
    public List<Folder> Folders { get; set; }
    public List<MeetingForum> MeetingForums { get; set; }
    public List<string> OtherGridSettings { get; set; }
  }
}
