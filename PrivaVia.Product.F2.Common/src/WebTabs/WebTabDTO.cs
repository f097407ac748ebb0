/*
 * Describes web tabs for the main, case and dossier windows, where each tab lists allowed internal
 * URL prefixes and any prefix can be reduced to its scheme and host.
 */
using PrivaVia.Utility;
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.WebTabs
{
  public class AllowedInternalPrefixDTO
  {
    public string Prefix { get; set; }

    /// <summary>
    /// new Uri throws for a null, relative or malformed Prefix.
    /// </summary>
    public string GetSchemeAndHost() => new Uri(Prefix).GetSchemeAndHost();
  }

  public class WebTabDTO
  {
    public string Title { get; set; }
    public string UrlMask { get; set; }
    public string Id { get; set; }
    public bool OpenExternally { get; set; }
    public List<AllowedInternalPrefixDTO> AllowedInternalPrefixes { get; set; } = [];
  }

  public class WebTabsDTO
  {
    public List<WebTabDTO> MainWindowTabs { get; set; } = [];
    public List<WebTabDTO> CaseWindowTabs { get; set; } = [];
    public List<WebTabDTO> DossierWindowTabs { get; set; } = [];
  }
}
