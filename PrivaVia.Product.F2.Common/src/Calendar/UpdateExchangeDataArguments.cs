/*
 * Carries an ExchangeData record holding new values for an update.
 */
namespace PrivaVia.Product.F2.Common.Calendar;

public class UpdateExchangeDataArguments
{
  public ExchangeData UpdateData { get; set; }
}
