/*
 * Carries the callback that supplies overlay texts and their parameters for each page; by default
 * it returns none for any page.
 */
namespace PrivaVia.Pdf.Common
{
    /// <summary>
    /// Parameters for postprocessing of PDFs after conversions.
    /// </summary>
    public class PdfPostProcessingParameters
    {
        public PdfPostProcessingParameters()
        {
        }

        public PdfPostProcessingParameters(GetOverlaysForPageFunc getOverlaysForPage)
        {
            GetOverlaysForPage = getOverlaysForPage;
        }

        public PdfPostProcessingParameters(string headerText, PdfOverlayParameters headerParameters)
        {
            if (headerText != null)
            {
                if (headerParameters == null)
                    throw new System.ArgumentNullException(nameof(headerParameters), 
                                                            $"{nameof(headerParameters)} must be non-null if {nameof(headerText)} is.");
                // Only page argument 1 gets the header; any other page gets an empty array. A null
                // headerText leaves the default callback in place.
                GetOverlaysForPage = 
                    (i) => i == 1 ? new []{ (headerText, headerParameters) } : new (string, PdfOverlayParameters)[0];
            }
        }

        /// <summary>
        /// The default returns an empty array, so callers never receive null from it.
        /// </summary>
        public GetOverlaysForPageFunc GetOverlaysForPage { get; set; } = _ => new (string, PdfOverlayParameters)[0];
    }
}
