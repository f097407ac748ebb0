/*
 * Mass-case request that applies one journal plan update to the listed cases.
 */
namespace PrivaVia.Product.F2.Common.Cases
{
    public class ChangeJournalPlanOnCasesArgs : MassCasesBaseArgs
    {
        public JournalPlanUpdateArgs JournalPlanUpdateArgs { get; set; }
    }
}
