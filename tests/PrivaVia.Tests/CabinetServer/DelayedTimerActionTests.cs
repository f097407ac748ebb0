using System;
using System.Globalization;
using Castle.MicroKernel.Registration;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.DelayedTimerActions;
using PrivaVia.Cabinet.Server.Server.License;
using PrivaVia.Castle;
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.License;
using Xunit;

namespace PrivaVia.Tests.CabinetServer
{
    public class DelayedTimerActionTests
    {
        // The server registers its licence service before any service is made; this one reads them.
        public DelayedTimerActionTests()
        {
            if (!ObjectContainer.Instance.Kernel.HasComponent(typeof(ILicenseService)))
                ObjectContainer.Instance.Register(Component.For<ILicenseService>().ImplementedBy<LicenseService>());
        }

        // With no holiday culture set, the holidays are those of the current culture; the weekend and 09:00-17:00 are the defaults.
        [Fact]
        public void An_action_outside_work_hours_waits_for_the_next_working_day_past_weekends_and_holidays()
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("da-DK");
            try
            {
                var service = new DelayedTimerActionService();

                // Wednesday evening before Easter: Maundy Thursday, Good Friday, the weekend and Easter Monday are off.
                Assert.Equal(new DateTime(2025, 4, 22, 9, 0, 0), service.NextOnHours(new DateTime(2025, 4, 16, 18, 30, 0), 0));
                Assert.True(service.IsOutsideWorkHours(new DateTime(2025, 4, 18, 10, 0, 0)));
                Assert.Equal(new DateTime(2025, 4, 23, 17, 0, 0), service.NextOffHours(new DateTime(2025, 4, 23, 10, 0, 0)));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
