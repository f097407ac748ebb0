/*
 * Builds a tree of video entries from a folder tree. The folder constructor names the element
 * after the folder's last path segment, lets each top-level "video.mp4" fill in its server path
 * and start-up flag through PopulateStructure, and then recurses into every subfolder. A leading
 * two-digit prefix and space such as "01 " orders folders through SortValue and is stripped from
 * DisplayName. GenerateFullUrl later joins the configured cTube URL with ServerPath, and elements
 * without a video keep ServerPath null.
 */
using System.Collections.Generic;
using System.IO;
using PrivaVia.Castle;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.cTube;

public class cTubeStructureElement
{
    public bool StartUpElement { get; set; }
    
    public string DisplayName { get; set; }
    
    public string SortValue { get; set; }

    public string ServerPath { get; set; }
        
    public List<cTubeStructureElement> SubNodes { get; set; }

    public cTubeStructureElement()
    {
        SubNodes = new List<cTubeStructureElement>();
    }
    public cTubeStructureElement(string path, string startUpElementPath, string cTubeSitePath, bool fileElement = false)
    {
        SubNodes = new List<cTubeStructureElement>();

        if (!fileElement)
        {
            // E.g. "C:\\site\\01 Intro\\" trims to "C:\\site\\01 Intro", giving SortValue "01
            // Intro" and DisplayName "Intro".
            var dirName = path.Trim('\\');
            SortValue = dirName.Substring(dirName.LastIndexOf("\\") + 1);
            DisplayName = SortValue == null ? "" : StartsWithTwoDigitsAndASpace(SortValue) ? SortValue.Substring(2).Trim() : SortValue.Trim();
            // Only a file named exactly "video.mp4" directly in this folder counts; it overwrites
            // the names with its own folder's name and sets ServerPath.
            foreach (var file in Directory.EnumerateFiles(path, "video.mp4", SearchOption.TopDirectoryOnly))
            {
                PopulateStructure(file, startUpElementPath, cTubeSitePath);
            }
            // Each subfolder becomes a child element, recursing down the whole folder tree.
            foreach (var dir in Directory.EnumerateDirectories(path))
            {
                SubNodes.Add(new cTubeStructureElement(dir, startUpElementPath, cTubeSitePath));
            }
        }
        else
        {
            PopulateStructure(path, startUpElementPath, cTubeSitePath);
        }
    }

    public string GenerateFullUrl()
    {
        // An element without an existing video has no address and yields an empty string.
        if (ServerPath == null)
            return "";

        var cTubeSitePath = ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>().cTubeUrl;

        // Adds a '/' only when ServerPath has no leading '/' or '\\'; e.g. "01 Intro\\video.mp4"
        // becomes base + "/01 Intro\\video.mp4", keeping backslashes.
        return cTubeSitePath + (ServerPath.StartsWith("/") || ServerPath.StartsWith("\\")
            ? ServerPath
            : "/" + ServerPath);
    }
        
    private void PopulateStructure(string file, string startUpElementPath, string cTubeSitePath)
    {
        var pathInfo = new FileInfo(file);
        // For "...\\01 Intro\\video.mp4" the directory is "...\\01 Intro", whose last segment
        // gives SortValue "01 Intro".
        var dirName = pathInfo.DirectoryName.Replace(pathInfo.Name, "").Trim('\\');
        SortValue = dirName.Substring(dirName.LastIndexOf("\\") + 1);
        DisplayName = SortValue == null ? "" : StartsWithTwoDigitsAndASpace(SortValue) ? SortValue.Substring(2).Trim() : SortValue.Trim();
        // Removing the site path makes ServerPath relative to the site; a file that no longer
        // exists leaves it null.
        ServerPath = pathInfo.Exists ? file.Replace(cTubeSitePath, "") : null;
        // The lower-cased file path is compared as is, so this matches only when
        // startUpElementPath is also lower case.
        StartUpElement = file.ToLower() == startUpElementPath;
    }

    private static bool StartsWithTwoDigitsAndASpace(string name)
    {
        // "01 Intro" passes; "1 Intro" and "012" fail, and names shorter than three characters
        // fail before indexing.
        return name.Length >= 3 && char.IsDigit(name, 0) && char.IsDigit(name, 1) && char.IsWhiteSpace(name, 2);
    }
}
