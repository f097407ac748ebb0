/*
 * Carries the id of a time registration to delete; the parameterless constructor leaves it 0.
 */
namespace PrivaVia.Product.F2.Common.TimeTracker
{
  public class DeleteRegistrationArgs
  {
    public DeleteRegistrationArgs()
    {
    }

    public DeleteRegistrationArgs(long id)
    {
      Id = id;
    }

    public long Id { get; set; }
  }
}
