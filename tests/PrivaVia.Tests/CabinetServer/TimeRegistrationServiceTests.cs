/*
 * Checks that compacting time registrations merges one registration lying wholly inside another on
 * the same case into a single entry that spans the outer one.
 */
using System;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.TimeTracker;
using PrivaVia.Product.F2.Common.TimeTracker;
using Xunit;

namespace PrivaVia.Tests.CabinetServer
{
    public class TimeRegistrationServiceTests
    {
        [Fact]
        public void A_registration_lying_inside_another_is_merged_into_the_outer_span()
        {
            var day = new DateTime(2026, 3, 2);
            using (new CurrentUserImpersonator(new DummyCurrentUserInformation()))
            {
                // Both registrations are on case 7, the first from 9:00 to 12:00 and the second
                // from 10:00 to 11:00.
                var merged = new TimeRegistrationService().CompactRegistrations(new[]
                {
                    new TimeRegistrationArgs { CaseNodeId = 7, StartTime = day.AddHours(9), EndTime = day.AddHours(12) },
                    new TimeRegistrationArgs { CaseNodeId = 7, StartTime = day.AddHours(10), EndTime = day.AddHours(11) },
                }).ToList();

                // The merge keeps the outer span: 10:00–11:00 lies within 9:00–12:00, so exactly
                // one registration, 9:00–12:00, comes out.
                Assert.Equal(new[] { (day.AddHours(9), day.AddHours(12)) }, merged.Select(r => (r.StartTime, r.EndTime)));
            }
        }
    }
}
