/*
 * Merge engine choice stored as a short, with values 0 to 3. Default (0) defers to the configured
 * engine, and None (3) skips merging.
 */
using System.ComponentModel;

namespace PrivaVia.Product.F2.Common
{
    public enum TemplateMergeEngineType : short
    {
        [Description("Default engine configured for F2")]
        Default = 0,
        [Description("Current version of OpenXMLMerger")]
        OpenXMLMerger = 1,
        [Description("OpenXMLMerger with phrase-archive in word-file")]
        OpenXMLMergerPhraseArchiveFile = 2,
        [Description("None - data will not be merged into template")]
        None = 3
    }
}
