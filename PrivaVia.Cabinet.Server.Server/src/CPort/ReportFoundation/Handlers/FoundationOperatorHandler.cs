/*
 * Caches the standard column operators per language. The first request for a language builds and
 * localizes a list, and later calls return that same list.
 */
namespace PrivaVia.Cabinet.Server.Server.CPort.ReportFoundation.Handlers
{
    using System.Collections.Generic;
    using PrivaVia.Utility;
    using global::CPort.Domain.Report.Conditions;

    internal sealed class FoundationOperatorHandler
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        /// <summary>
        /// Falls back to an empty string when no language service is set, so that case gets its own
        /// cache entry.
        /// </summary>
        private static string LanguageKey => FileLocalizer.Default.LanguageService?.CurrentLanguage ?? "";

        private static Dictionary<string, List<ReportColumnOperator>> Operators { get; }

        static FoundationOperatorHandler()
        {
            Operators = new Dictionary<string, List<ReportColumnOperator>>();
        }

        private static void FetchOperators()
        {
            Operators.Add(LanguageKey, new List<ReportColumnOperator>());
            
            foreach (var op in StandardReportColumnOperator.AllOperators)
            {
                // AllOperators builds new operator objects on each read, so naming them for one
                // language leaves the other languages' lists as they were.
                op.Name = _(op.Id);
                Operators[LanguageKey].Add(op);
            }
        }

        public static List<ReportColumnOperator> GetStandardOperators()
        {
            // Every caller asking for the same language shares the returned list instance.
            if (!Operators.ContainsKey(LanguageKey))
                FetchOperators();
            
            return Operators[LanguageKey];
        }
    }
}
