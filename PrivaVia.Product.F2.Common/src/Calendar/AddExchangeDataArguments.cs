/*
 * Carries one ExchangeData record to be inserted.
 */
namespace PrivaVia.Product.F2.Common.Calendar;

public class AddExchangeDataArguments
{
  public ExchangeData InsertData { get; set; }
}
