/*
 * Writes document identity tags into file names and reads them back. A tag holds a server prefix,
 * node id, version, parent id and a check value from ExtraMath.CalcMod11. The constructor picks
 * either braces with # separators or underscores, and every other method uses the regex and
 * template chosen there. GetInfoDocPath adds a tag before the extension, GetInfoFromFileName and
 * GetInfoObjectFromFileName read it back and verify the check value, and CleanName only strips
 * tags.
 */
namespace PrivaVia.Product.F2.Common
{
  using System;
  using System.IO;
  using System.Text.RegularExpressions;

  using PrivaVia.Utility;

  public class InfoDocPathTool
  {
    public enum InfoFormats
    {
      Desktop = 0,
      F2Touch = 1,
    }

    string _serverPropertyPrefix;
    Regex _documentInfoReg;
    string _documentInfoTemplate;

    public InfoDocPathTool(string serverPropertyPrefix, InfoFormats infoFormat = InfoFormats.Desktop)
    {
      _serverPropertyPrefix = serverPropertyPrefix;
      if (infoFormat == InfoFormats.Desktop)
      {
        // Group 1 is the prefix (letters, then optional digits). Group 2 is the node id (up to 17
        // digits), group 3 the version (up to 4), group 4 the parent id and group 5 the check
        // value (up to 2).
        _documentInfoReg = new Regex(@"\{([a-zA-Z]+[0-9]*)#(\d{1,17})#(\d{1,4})#(\d{1,17})#(\d{1,2})\}");
        // Template arguments in order: path without extension, prefix, node id, version, parent
        // id, check value, extension. The doubled braces write literal braces.
        _documentInfoTemplate = "{0}{{{1}#{2}#{3}#{4}#{5}}}{6}";
      }
      else
      {
        _documentInfoReg = new Regex(@"_([a-zA-Z]+[0-9]*)_(\d{1,17})_(\d{1,4})_(\d{1,17})_(\d{1,2})");
        // Same field order with underscores, for example Report_srv_123_2_45_c.docx.
        _documentInfoTemplate = "{0}_{1}_{2}_{3}_{4}_{5}{6}";
      }
    }

    public string CleanName(string path)
    {
      var matches = _documentInfoReg.Matches(path);
      foreach (Match match in matches)
      {
        // Strips every tag, whatever its prefix.
        path = path.Replace(match.Value, "");
      }
      return path;
    }

    public string GetInfoDocPath(string path, long nodeId, long parentId, short version)
    {
      // For path C:\docs\Report.docx, prefix srv, node 123, parent 45 and version 2, Desktop
      // format gives C:\docs\Report{srv#123#2#45#c}.docx, where c is CalcMod11(123, 2). The
      // version comes before the parent id.
      return string.Format(
        _documentInfoTemplate,
        Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path)),
        _serverPropertyPrefix,
        nodeId,
        version,
        parentId,
        ExtraMath.CalcMod11(nodeId, version),
        Path.GetExtension(path));
    }

    public string GetInfoDocPath(Document doc)
    {
      return GetInfoDocPath(doc.TitleWithFileExtension, doc.NodeId, doc.parentId, doc.Version);
    }

    /// <summary>
    /// Returns the path with all tags removed. The out values stay zero unless a tag with this
    /// tool's prefix parses and passes the check.
    /// </summary>
    public string GetInfoFromFileName(string path, out long nodeId, out short version, out long parentNodeId)
    {
      nodeId = 0;
      version = 0;
      parentNodeId = 0;

      var matches = _documentInfoReg.Matches(path);
      foreach (Match match in matches)
      {
        path = path.Replace(match.Value, "");
        // The prefix is compared ignoring case. Tags with other prefixes are stripped but not
        // read.
        if (_serverPropertyPrefix.ToLower() == match.Groups[1].Value.ToLower())
        {
          int mod11;
          // If any field fails to parse or the check fails, all three outputs go back to zero, so
          // partial values never leak out. When several tags match, the last one decides.
          if (!(int.TryParse(match.Groups[5].Value, out mod11) && long.TryParse(match.Groups[2].Value, out nodeId) && short.TryParse(match.Groups[3].Value, out version) && long.TryParse(match.Groups[4].Value, out parentNodeId))
            || !ExtraMath.CheckMod11(mod11, nodeId, version))
          {
            nodeId = 0;
            version = 0;
            parentNodeId = 0;
          }
        }
      }
      return path;
    }

    public class DocInfo
    {
      public long NodeId { get; set; }

      public long ParentNodeId { get; set; }

      public short Version { get; set; }

      public string Path { get; set; }

    }
    public DocInfo GetInfoObjectFromFileName(string path)
    {
      long nodeId = 0;
      short version = 0;
      long parentNodeId = 0;
      path = GetInfoFromFileName(path, out nodeId, out version, out parentNodeId);
      // Returns null when no valid tag was found, because nodeId then stays at zero.
      if (nodeId > 0)
        return new DocInfo() { NodeId = nodeId, ParentNodeId = parentNodeId, Path = path, Version = version };
      else
        return null;
    }
  }
}
