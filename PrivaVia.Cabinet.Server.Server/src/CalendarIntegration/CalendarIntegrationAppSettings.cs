/*
 * Declares the database-backed settings for Outlook and OWA calendar integration: an on/off
 * switch, the OWA version, URL templates for several calendar views, and two settings for showing
 * the calendar in an embedded web view. Every field is restricted to setter privileges, grouped
 * under General and flagged Hidden. Most are marked client side. The last two are instead also
 * restricted to the super setter, flagged ReadOnly and overridable from the appsettings JSON. The
 * class is not static, but it holds only static readonly fields, which are built once on first
 * use.
 */
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.CalendarIntegration
{
    public class CalendarIntegrationAppSettings
    {
        /// <summary>
        /// The default is false, so calendar integration stays off until the stored value is
        /// changed.
        /// </summary>
        public static readonly DBAppSetting<bool> OutlookCalendarIntegrationEnabled = DBAppSettingFactory.New("OutlookCalendarIntegrationEnabled")
            .AndDefaultValue(false)
            .WithDescription(@"This setting can enable Outlook calendar integration.")
            .RestrictedAs(DBAppSettingPrivileges.PrivaViaSetter)
            .Grouped(DBAppSettingGroupEnum.General)
            .Flagged(DBAppSettingFlagEnum.Hidden)
            .SetClientSide();

        /// <summary>
        /// The default is a composite format string with two placeholders, so filling it needs two
        /// arguments: "a" and "b" give "a/b/calendar". Its description limits its use to OWA 2003.
        /// </summary>
        public static readonly DBAppSetting<string> OthersCalendarUrl = DBAppSettingFactory.New("OthersCalendarUrl")
            .AndDefaultValue("{0}/{1}/calendar")
            .WithDescription(@"The format of the URL for fetching the calendar of another user - only used in OWA 2003.")
            .RestrictedAs(DBAppSettingPrivileges.PrivaViaSetter)
            .Grouped(DBAppSettingGroupEnum.General)
            .Flagged(DBAppSettingFlagEnum.Hidden)
            .SetClientSide();

        /// <summary>
        /// How to show the calendar in OWA with the view = week. Different syntax in OWA 2003 compared to 2007/2010.
        /// </summary>
        public static readonly DBAppSetting<string> WeeklyCalendarUrl = DBAppSettingFactory.New("WeeklyCalendarUrl")
            .AndDefaultValue("")
            .WithDescription("How to show the calendar in OWA with view = week. Different syntax in OWA 2003 compared to 2007/2010.\r\n\r\nExample: https://mailtest.example/owa/auth/logon.aspx?replaceCurrent=1&url=https%3a%2f%2fmailtest.example%2fowa%2f%23path=%2fcalendar")
            .RestrictedAs(DBAppSettingPrivileges.PrivaViaSetter)
            .Grouped(DBAppSettingGroupEnum.General)
            .Flagged(DBAppSettingFlagEnum.Hidden)
            .SetClientSide();

        /// <summary>
        /// How to show the calendar in OWA with the view = week. Different syntax in OWA 2003 compared to 2007/2010.
        /// </summary>
        public static readonly DBAppSetting<string> DailyCalendarUrl = DBAppSettingFactory.New("DailyCalendarUrl")
            .AndDefaultValue("")
            .WithDescription("How to show the calendar in OWA with view = week. Different syntax in OWA 2003 compared to 2007/2010.\r\n\r\nExample: https://servername/owa/{0:yy-MM-dd hh:mm:ss}{1:y}{2:M}{3:d}")
            .RestrictedAs(DBAppSettingPrivileges.PrivaViaSetter)
            .Grouped(DBAppSettingGroupEnum.General)
            .Flagged(DBAppSettingFlagEnum.Hidden)
            .SetClientSide();


        /// <summary>
        /// The description pairs this with OWA 2007 and 2010, so it matters together with an
        /// OwaVersion of one of those values.
        /// </summary>
        public static readonly DBAppSetting<string> AppointmentCalendarUrl = DBAppSettingFactory.New("AppointmentCalendarUrl")
            .AndDefaultValue("")
            .WithDescription("Used in OWA 2007 and 2010 to show an appointment directly in OWA.\r\n\r\nExample: https://servername/owa/?ae=Folder&amp;t=IPF.Appointment")
            .RestrictedAs(DBAppSettingPrivileges.PrivaViaSetter)
            .Grouped(DBAppSettingGroupEnum.General)
            .Flagged(DBAppSettingFlagEnum.Hidden)
            .SetClientSide();

        /// <summary>
        /// The value is a free string, not an enum. The description lists 2003, 2007, 2010 and
        /// Outlook as the allowed values, but nothing in this declaration restricts the value to
        /// them. The default "Outlook" means Outlook is used instead of OWA.
        /// </summary>
        public static readonly DBAppSetting<string> OwaVersion = DBAppSettingFactory.New("OwaVersion")
            .AndDefaultValue("Outlook")
            .WithDescription(@"Specifies the version of OWA that the customer uses. Allowed values are 2003, 2007, 2010 and Outlook (use Outlook instead of OWA).")
            .RestrictedAs(DBAppSettingPrivileges.PrivaViaSetter)
            .Grouped(DBAppSettingGroupEnum.General)
            .Flagged(DBAppSettingFlagEnum.Hidden)
            .SetClientSide();

        /// <summary>
        /// By its description, only OWA 2003 uses this setting, as the base address of the Exchange
        /// calendar. The default is empty.
        /// </summary>
        public static readonly DBAppSetting<string> WebAccessUrl = DBAppSettingFactory.New("WebAccessUrl")
            .AndDefaultValue("")
            .WithDescription("URL to exchange calendar - only used in OWA 2003.\r\n\r\nExample: http://servername/exchange")
            .RestrictedAs(DBAppSettingPrivileges.PrivaViaSetter)
            .Grouped(DBAppSettingGroupEnum.General)
            .Flagged(DBAppSettingFlagEnum.Hidden)
            .SetClientSide();

        /// <summary>
        /// Unlike the settings above, this one is not marked client side. It is flagged ReadOnly
        /// and can be overridden from the appsettings JSON, so its effective value can come from
        /// that file rather than from the database. The default is true.
        /// </summary>
        public static readonly DBAppSetting<bool> UseWebViewAsOutlookWebCalendar = DBAppSettingFactory
            .New(nameof(UseWebViewAsOutlookWebCalendar))
            .AndDefaultValue(true)
            .WithDescription("When turned on it will use the chromium based version of Microsoft Edge to display Calendar")
            .RestrictedAs(DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingPrivileges.PrivaViaSetter)
            .Grouped(DBAppSettingGroupEnum.General)
            .Flagged(DBAppSettingFlagEnum.ReadOnly, DBAppSettingFlagEnum.Hidden)
            .OverridedByAppSettingsJson();

        /// <summary>
        /// Holds URL prefixes, not full URLs. An auth URL that starts with one of them is meant to
        /// stay in the local browser. With the default empty list there are no prefixes to match.
        /// This setting shares the ReadOnly flag and the appsettings JSON override with the one
        /// above.
        /// </summary>
        public static readonly DBAppSetting<List<string>> OutlookWebCalendarAuthUrls = DBAppSettingFactory
            .New(nameof(OutlookWebCalendarAuthUrls))
            .AndDefaultValue(new List<string>())
            .WithDescription("Url prefixes on auth urls to the calendar service used to let them be " +
                             "displayed in the local browser and not get redirected to an external browser")
            .RestrictedAs(DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingPrivileges.PrivaViaSetter)
            .Grouped(DBAppSettingGroupEnum.General)
            .Flagged(DBAppSettingFlagEnum.ReadOnly, DBAppSettingFlagEnum.Hidden)
            .OverridedByAppSettingsJson();
    }
}
