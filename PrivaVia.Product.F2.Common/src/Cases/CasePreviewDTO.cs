/*
 * Bundles what a case preview shows: the case, its keywords, the responsible party, case and
 * supplementary parties, and security groups presented as parties.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Cases
{
    public class CasePreviewDTO
    {
        public F2Case Case { get; set; }
        
        public KeyWord[] KeyWords { get; set; }
       
        public EsdhParty ResponsibleParty { get; set; }
        
        public List<EsdhParty> CaseParties { get; set; }
        
        public List<EsdhParty> SupplementaryParties { get; set; }
        
        public List<EsdhParty> SecurityGroupsAsParties { get; set; }
      
    }
}
