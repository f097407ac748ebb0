namespace PrivaVia.Product.F2.Common.CaseHelp
{
    public enum CaseHelpDecision
    {
        /// <summary>
        /// Decision not taken yet on the suggestions i pop-up
        /// </summary>
        Undecided,
        /// <summary>
        /// Decision to decide undecided each suggestion
        /// </summary>
        DecidePerSuggestionSet,
        /// <summary>
        /// Decision to comply with all undecided suggestions
        /// </summary>
        ComplyWithSuggestions,
        /// <summary>
        /// Runs the overall action instead of deciding per suggestion.
        /// </summary>
        ExecuteOverallAction,
    }
}
