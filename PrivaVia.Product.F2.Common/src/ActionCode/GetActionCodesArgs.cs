/*
 * Arguments for fetching action codes; each filter is a nullable int and stays null unless set.
 */
namespace PrivaVia.Product.F2.Common.ActionCode
{
    public class GetActionCodesArgs
    {
        public int? JournalPlanCode { get; set; }

        public int? JournalPlanParentCode { get; set; }

        public int? ActionCodeParent { get; set; }
        
        public GetActionCodesArgs()
        {

        }
    }
}
