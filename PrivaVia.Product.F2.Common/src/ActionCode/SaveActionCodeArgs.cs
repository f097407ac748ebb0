/*
 * Arguments for saving action codes; the id list stays null until assigned, because the
 * constructor sets nothing.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.ActionCode
{
    public class SaveActionCodeArgs
    {
        public List<long> ActionCodeEnumTypeItemId { get; set; }

        public int journalPlanCode { get; set; }
        
        public SaveActionCodeArgs()
        {

        }
    }
}
