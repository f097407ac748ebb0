/*
 * Extension methods that sort a nullable positioning into vertical and horizontal groups. A null
 * value is not top, left, center or right, so IsBottom returns true for it.
 */
namespace PrivaVia.Pdf.Common
{
    public static class PdfTextPositioningActions
    {
        public static bool IsTop(this PdfTextPositioning? positioning) =>
            positioning == PdfTextPositioning.TopLeft ||
            positioning == PdfTextPositioning.TopCenter ||
            positioning == PdfTextPositioning.TopRight;

        public static bool IsBottom(this PdfTextPositioning? positioning) => !positioning.IsTop();

        public static bool IsLeft(this PdfTextPositioning? positioning) =>
            positioning == PdfTextPositioning.TopLeft ||
            positioning == PdfTextPositioning.BottomLeft;

        public static bool IsCenter(this PdfTextPositioning? positioning) =>
            positioning == PdfTextPositioning.TopCenter ||
            positioning == PdfTextPositioning.BottomCenter;

        public static bool IsRight(this PdfTextPositioning? positioning) =>
            positioning == PdfTextPositioning.TopRight ||
            positioning == PdfTextPositioning.BottomRight;
    }
}
