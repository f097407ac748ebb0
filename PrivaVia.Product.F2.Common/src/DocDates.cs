/*
 * Pairs an optional created date with an optional edited date. Either one may be null.
 */
namespace PrivaVia.Product.F2.Common
{
  using System;

  public class DocDates
  {
    public DateTime? CreatedDate { get; set; }

    public DateTime? EditedDate { get; set; }
  }
}
