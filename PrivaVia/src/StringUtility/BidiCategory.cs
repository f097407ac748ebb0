namespace PrivaVia.StringUtility
{
    /// <summary>
    /// The Unicode bidirectional category of a character, named as in the framework's own
    /// (non-public) System.Globalization.BidiCategory, which UnicodeUtility reads by name.
    /// </summary>
    public enum BidiCategory
    {
        LeftToRight = 0,
        LeftToRightEmbedding = 1,
        LeftToRightOverride = 2,
        RightToLeft = 3,
        RightToLeftArabic = 4,
        RightToLeftEmbedding = 5,
        RightToLeftOverride = 6,
        PopDirectionalFormat = 7,
        EuropeanNumber = 8,
        EuropeanNumberSeparator = 9,
        EuropeanNumberTerminator = 10,
        ArabicNumber = 11,
        CommonNumberSeparator = 12,
        NonSpacingMark = 13,
        BoundaryNeutral = 14,
        ParagraphSeparator = 15,
        SegmentSeparator = 16,
        Whitespace = 17,
        OtherNeutrals = 18,
        LeftToRightIsolate = 19,
        RightToLeftIsolate = 20,
        FirstStrongIsolate = 21,
        PopDirectionIsolate = 22,
    }
}
