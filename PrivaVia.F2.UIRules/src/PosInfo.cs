namespace PrivaVia.F2.UIRules
{
    /// <summary>
    /// Where a node of the syntax tree stands in the source: from its first character to its last,
    /// lines and columns counted from 1.
    /// </summary>
    public class PosInfo
    {
        public PosInfo(int startLine, int startColumn, int endLine, int endColumn)
        {
            StartLine = startLine;
            StartColumn = startColumn;
            EndLine = endLine;
            EndColumn = endColumn;
        }

        public int StartLine { get; }
        public int StartColumn { get; }
        public int EndLine { get; }
        public int EndColumn { get; }

        /// <summary>
        /// The span from the start of the first to the end of the second; a missing position gives
        /// way to the other one.
        /// </summary>
        public static PosInfo CombinePositions(PosInfo first, PosInfo last)
        {
            if (first == null) return last;
            if (last == null) return first;
            return new PosInfo(first.StartLine, first.StartColumn, last.EndLine, last.EndColumn);
        }
    }
}
