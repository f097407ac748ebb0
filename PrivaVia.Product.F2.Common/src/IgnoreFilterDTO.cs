using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// The public disclosure ignore filter as the client shows it: lower-cased titles, file names
    /// and extensions, and the attached items as localized text.
    /// </summary>
    public class IgnoreFilterDTO
    {
        public List<string> DossierTitles { get; set; }
        public List<string> FileNames { get; set; }
        public List<string> FileExtensions { get; set; }
        public List<string> AttachedItems { get; set; }
    }
}
