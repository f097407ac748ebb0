/*
 * Dynamic-list row carrying one party plus an error message string.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement;

public class CasePartyDynamicListDataDTO : BaseDynamicListDataDTO
{
    public EsdhParty Party { get; set; }
    public string ErrorMessage { get; set; }
}
