/*
 * Wraps one time registration to create.
 */
namespace PrivaVia.Product.F2.Common.TimeTracker
{
  public class CreateRegistrationArgs
  {
    public TimeRegistrationArgs Registration {get; set;}
  }
}
