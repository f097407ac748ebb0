/*
 * Carries a caller's answer to case-help suggestions: undecided, comply with the suggestions, one
 * overall action, or separate actions per suggestion set. Each static factory sets OverallDecision
 * to match the data it fills in, and DecideIndividually lets a caller add per-set decisions one at
 * a time.
 */
using PrivaVia.Utility;
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.CaseHelp
{
    [Serializable]
    public class CaseHelpArgs
    {
        public CaseHelpDecision OverallDecision { get; set; }

        /// <summary>
        /// Only these two decisions count; DecidePerSuggestionSet and Undecided both give false.
        /// </summary>
        public bool FullyDecided =>
            OverallDecision == CaseHelpDecision.ComplyWithSuggestions ||
            OverallDecision == CaseHelpDecision.ExecuteOverallAction;
        /// <summary>
        /// Each entry keys a list of suggested change types to the action chosen for them; it
        /// starts empty so DecideIndividually can add to it directly.
        /// </summary>
        public List<XmlSerializableKeyValuePair<List<SuggestedChangeType>, CaseHelpAction>>
            IndividualDecisions { get; set; } = new List<XmlSerializableKeyValuePair<List<SuggestedChangeType>, CaseHelpAction>>();

        public CaseHelpAction OverallAction { get; set; }

        public static CaseHelpArgs Undecided => new CaseHelpArgs(CaseHelpDecision.Undecided);

        public static CaseHelpArgs DecidePerSuggestionSet(
            List<XmlSerializableKeyValuePair<List<SuggestedChangeType>, CaseHelpAction>> individualDecisions) =>
            new CaseHelpArgs(individualDecisions);

        public static CaseHelpArgs DecidePerSuggestionSet(
            XmlSerializableKeyValuePair<List<SuggestedChangeType>, CaseHelpAction> individualDecision) =>
            new CaseHelpArgs(
                new List<XmlSerializableKeyValuePair<List<SuggestedChangeType>, CaseHelpAction>>() { individualDecision });

        public static CaseHelpArgs ComplyWithSuggestions => new CaseHelpArgs(CaseHelpDecision.ComplyWithSuggestions);

        public static CaseHelpArgs ExecuteOverallChanges(AppliedCaseHelpChanges changes) =>
            new CaseHelpArgs(CaseHelpAction.ExecuteChanges(changes));

        /// <summary>
        /// Skip is an overall action of type Skip, so OverallDecision becomes ExecuteOverallAction
        /// and FullyDecided is true.
        /// </summary>
        public static CaseHelpArgs Skip => new CaseHelpArgs(CaseHelpAction.Skip);

        [Obsolete("For serialization only")]
        public CaseHelpArgs()
        {
        }

        private CaseHelpArgs(CaseHelpDecision overallDecision)
        {
            OverallDecision = overallDecision;
        }

        private CaseHelpArgs(CaseHelpAction overallAction) : this(CaseHelpDecision.ExecuteOverallAction) =>
            OverallAction = overallAction;

        /// <summary>
        /// Stores the passed list itself, not a copy, so later changes to that list show up here.
        /// </summary>
        private CaseHelpArgs(List<XmlSerializableKeyValuePair<List<SuggestedChangeType>, CaseHelpAction>> individualDecisions) : this(CaseHelpDecision.DecidePerSuggestionSet) =>
            IndividualDecisions = individualDecisions;

        public void DecideIndividually(List<SuggestedChangeType> suggestions, CaseHelpAction action)
        {
            // Switches the decision even if another was already chosen, and leaves any
            // OverallAction already set in place.
            OverallDecision = CaseHelpDecision.DecidePerSuggestionSet;
            IndividualDecisions.Add(new XmlSerializableKeyValuePair<List<SuggestedChangeType>, CaseHelpAction>(suggestions, action));
        }
    }
}
