using System;
using System.Collections.Generic;
using System.Drawing;

namespace PrivaVia.Pdf.Common
{
    /// <summary>
    /// Serializable because results are handed between processes.
    /// </summary>
    [Serializable]
    public class PdfResult
    {
        public PdfResult(string filePath, bool primaryApp, string usedApp, bool savePreviewOnly, Exception restartReason = null)
        {
            FilePath = filePath;
            PrimaryApplicationUsed = primaryApp;
            UsedApplication = usedApp;
            RestartReason = restartReason;
            SavePreviewOnly = savePreviewOnly;
        }

        public string FilePath { get; set; }
        public bool PrimaryApplicationUsed { get; set; }
        public Exception RestartReason { get; set; }
        public string UsedApplication { get; set; }
        public bool SavePreviewOnly { get; set; }
    }

    public class PdfConverterArguments
    {
        public long? DocumentId { get; set; }
        public string TempPath { get; set; }
        public bool MayRemoveInputFile { get; set; }
    }

    /// <summary>
    /// Text formatting for PDF output
    /// </summary>
    public class PdfTextFormatting
    {
        public PdfTextFormatting()
        {
        }

        /// <summary>
        /// Colours left null become black background and white text, matching the defaults used by
        /// the parameterless constructor.
        /// </summary>
        public PdfTextFormatting(
            PdfFont font, PdfFontStyle fontStyle, float fontSize,
            Color? backgroundColor = null, Color? textColor = null)
        {
            Font = font;
            FontStyle = fontStyle;
            FontSize = fontSize;
            BackgroundColor = backgroundColor ?? Color.Black;
            TextColor = textColor ?? Color.White;
        }

        public PdfFont Font { get; set; } = PdfFont.TimesRoman;
        public PdfFontStyle FontStyle { get; set; } = PdfFontStyle.Normal;
        public float FontSize { get; set; } = 10;
        public Color BackgroundColor { get; set; } = Color.Black;
        public Color TextColor { get; set; } = Color.White;
    }

    /// <summary>
    /// Positioning of the overlay text on the page
    /// </summary>
    public enum PdfTextPositioning
    {
        TopLeft,
        TopCenter,
        TopRight,
        BottomLeft,
        BottomCenter,
        BottomRight
    }

    /// <summary>
    /// Parameters for overlay text placed on the pages of the PDF
    /// </summary>
    public class PdfOverlayParameters
    {
        /// <summary>
        /// A null suffix with AutoSuffix set means the suffix is computed when the overlay is
        /// drawn.
        /// </summary>
        private string _suffix;
        private bool _autoSuffix = true;
        private PdfTextFormatting _formatting = new PdfTextFormatting();

        public PdfOverlayParameters()
        {
        }

        public PdfOverlayParameters(
            PdfTextFormatting formatting,
            SizeF? topLeftMargin = null,
            SizeF? bottomRightMargin = null,
            PdfTextPositioning textPositioning = PdfTextPositioning.TopLeft,
            bool cutOffWithEllipsis = true)
        {
            // Formatting is never null; both this constructor and the setter reject null.
            _formatting = formatting ?? throw new ArgumentNullException(nameof(formatting));
            // The default margins are 30 wide and 0 high, the same as the property initialisers.
            TopLeftMargin = topLeftMargin ?? new SizeF(30, 0);
            BottomRightMargin = bottomRightMargin ?? new SizeF(30, 0);
            TextPositioning = textPositioning;
            CutOffWithEllipsis = cutOffWithEllipsis;
        }

        public PdfOverlayParameters(
            PdfFont font,
            PdfFontStyle fontStyle = PdfFontStyle.Normal,
            float fontSize = 10,
            Color? backgroundColor = null,
            Color? textColor = null,
            SizeF? topLeftMargin = null,
            SizeF? bottomRightMargin = null,
            PdfTextPositioning textPositioning = PdfTextPositioning.TopLeft,
            bool cutOffWithEllipsis = true)
            :
            this(new PdfTextFormatting(font, fontStyle, fontSize, backgroundColor, textColor),
                 topLeftMargin, bottomRightMargin, textPositioning, cutOffWithEllipsis)
        {
        }

        public PdfTextFormatting Formatting
        {
            get => _formatting;
            set => _formatting = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <summary>
        /// These four properties are views onto the two SizeF margins: Width is the horizontal
        /// margin and Height the vertical one. Setting one replaces the whole SizeF and keeps the
        /// other dimension.
        /// </summary>
        public float RightMargin
        {
            get => BottomRightMargin.Width;
            set => BottomRightMargin = new SizeF(value, BottomRightMargin.Height);
        }

        public float BottomMargin
        {
            get => BottomRightMargin.Height;
            set => BottomRightMargin = new SizeF(BottomRightMargin.Width, value);
        }

        public float LeftMargin
        {
            get => TopLeftMargin.Width;
            set => TopLeftMargin = new SizeF(value, TopLeftMargin.Height);
        }

        public float TopMargin
        {
            get => TopLeftMargin.Height;
            set => TopLeftMargin = new SizeF(TopLeftMargin.Width, value);
        }

        /// <summary>
        /// Prefix to put before whatever is overlaid (always on its own line)
        /// </summary>
        public string Prefix { get; set; }

        /// <summary>
        /// Suffix to put after whatever is overlaid 
        /// </summary>
        public string Suffix
        {
            get => _suffix;
            set
            {
                // Setting a non-null suffix switches AutoSuffix off; setting null leaves
                // AutoSuffix as it was.
                if (value != null)
                    _autoSuffix = false;
                _suffix = value;
            }
        }

        // If true, AutoSuffix means that the suffix will be this instance's
        // PageInfo at draw time.
        public bool AutoSuffix
        {
            get => _autoSuffix;
            set
            {
                // Turning AutoSuffix on clears any explicit suffix. The suffix is cleared first
                // because the Suffix setter can change _autoSuffix.
                if (value)
                    Suffix = null;
                _autoSuffix = value;
            }
        }

        /// <summary>
        /// Margins for the top left location of the text relative to
        /// the top left corner of the page
        /// </summary>
        public SizeF TopLeftMargin { get; set; } = new SizeF(30, 0);

        /// <summary>
        /// Margins for the bottom right location of the text relative
        /// to the bottom right corner of the page
        /// </summary>
        public SizeF BottomRightMargin { get; set; } = new SizeF(30, 0);

        /// <summary>
        /// Positioning of the text on a page
        /// </summary>
        public PdfTextPositioning TextPositioning { get; set; } = PdfTextPositioning.TopLeft;

        /// <summary>
        /// If true, the text will be cut off with ellipsis if it doesn't
        /// fit the text area specified with the margins
        /// </summary>
        public bool CutOffWithEllipsis { get; set; } = true;
    }
}
