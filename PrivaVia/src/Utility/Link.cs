using System;

namespace PrivaVia.Utility
{
    /// <summary>
    /// A link to further information, as carried by errors (IHaveLinksForFurtherInformation).
    /// </summary>
    [Serializable]
    public class Link
    {
        public string Title { get; set; }
        public string Url { get; set; }
    }
}
