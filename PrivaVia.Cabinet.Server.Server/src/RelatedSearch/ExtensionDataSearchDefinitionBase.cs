/*
 * Abstract search condition whose registry-party document id collection does nothing, leaving the
 * given set unchanged.
 */
using System.Collections.Generic;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    public abstract class ExtensionDataSearchDefinitionBase : SearchCondition
    {
        public override void GetAllRegistryPartiesDocSearchIds(HashSet<int> docids)
        {

        }
    }


    
} 
