/*
 * Asks for the ExchangeData record of one dossier node.
 */
namespace PrivaVia.Product.F2.Common.Calendar;

public class GetExchangeDataArguments
{
  public long DossierNodeId { get; set; }
}
