/*
 * Carries an array of time registrations to save. The array is stored as passed, and the
 * parameterless constructor leaves it null.
 */
using PrivaVia.Product.F2.Common.UserInteraction;

namespace PrivaVia.Product.F2.Common.TimeTracker
{
  public class SaveTimeRegistrationArgs
  {
    public SaveTimeRegistrationArgs()
    {
    }

    public SaveTimeRegistrationArgs(TimeRegistrationArgs[] registrations)
    {
      Registrations = registrations;
    }

    public TimeRegistrationArgs[] Registrations { get; set; }
  }
}
