/*
 * Carries work-hours state (current work time, next on and off times, expedited flag and whether
 * it can be toggled) plus the argument for setting that flag.
 */
using System;

namespace PrivaVia.Product.F2.Common.WorkHours
{
    public class SetExpediatedStateArgs
    {
      public bool Value { get; set; }

      public SetExpediatedStateArgs()
      {
      }

      public SetExpediatedStateArgs(bool value)
      {
        Value = value;
      }
    }

    public class WorkHoursDTO
    {
        public bool IsWorkTime { get; set; }
        public DateTime? NextOnHours { get; set; }
        public DateTime NextOffHours { get; set; }
        public bool ExpediatedState { get; set; }
        public bool InitialCanToggleExpediatedState { get; set; }
    }
}
