using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    /// <summary>
    /// Parties selected within the search
    /// </summary>
    public class SelectedPartiesSearchDefinition
    {

    }

    /// <summary>
    /// MyUnit search definition
    /// </summary>
    public class MyUnitSearchDefinition
    {

    }

    /// <summary>
    /// Me search definition
    /// </summary>
    public class MeSearchDefinition
    {

    }
}
