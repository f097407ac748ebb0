/*
 * Declares the database-stored settings read by report generation: the two foundation folders, the
 * default and upper limits on rows and fetch time, and the Excel template folder and its data
 * worksheet. Each setting is a static DBAppSetting built from the field's name, a default, a
 * description, the privilege needed to change it and the cPort group. StandardFoundationsDir,
 * MaxRows and ServerTimeOutLimit require PrivaViaSuperSetter. Every other setting here requires
 * PrivaViaSetter.
 */
using PrivaVia.DBAppSettings;

namespace PrivaVia.Cabinet.Server.Server.CPort
{
    /// <summary>
    /// Settings of CPort reporting: where the report foundations are read from, the limits on rows
    /// and time (the smallest of configuration, foundation and server limit wins), and the Excel
    /// merge of report data.
    /// </summary>
    public static class CPortDBAppSettings
    {
        /// <summary>
        /// nameof makes the setting's name equal to the field name, so renaming the field also
        /// changes the name the setting is stored under.
        /// </summary>
        public static readonly DBAppSetting<string> StandardFoundationsDir = new DBAppSetting<string>(nameof(StandardFoundationsDir), "CPort\\StandardFoundations",
            "The folder of the report foundations that come with F2 (relative to the server folder, or absolute).", DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingGroupEnum.cPort);

        public static readonly DBAppSetting<string> CustomFoundationsDir = new DBAppSetting<string>(nameof(CustomFoundationsDir), "CPort\\CustomFoundations",
            "The folder of the customer's own report foundations (relative to the server folder, or absolute).", DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.cPort);

        /// <summary>
        /// Applies only when a foundation gives no row limit; because the smallest limit wins, a
        /// report without its own limit fetches at most 1000 rows by default, well under MaxRows of
        /// 10000.
        /// </summary>
        public static readonly DBAppSetting<int> FoundationDefaultRows = new DBAppSetting<int>(nameof(FoundationDefaultRows), 1000,
            "The largest number of rows a report fetches when its foundation sets no limit.", DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.cPort);

        /// <summary>
        /// The ceiling over every other row limit: with the defaults, a foundation that asks for
        /// 50000 rows still gets at most 10000.
        /// </summary>
        public static readonly DBAppSetting<int> MaxRows = new DBAppSetting<int>(nameof(MaxRows), 10000,
            "The largest number of rows any report may fetch.", DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingGroupEnum.cPort);

        /// <summary>
        /// In seconds; with the defaults a report whose foundation sets no time limit gets 30
        /// seconds, under the 300-second ServerTimeOutLimit.
        /// </summary>
        public static readonly DBAppSetting<int> FoundationDefaultTimeOut = new DBAppSetting<int>(nameof(FoundationDefaultTimeOut), 30,
            "The time in seconds a report may take to fetch its data when its foundation sets no limit.", DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.cPort);

        /// <summary>
        /// The ceiling on fetch time in seconds; a foundation that asks for 600 gets 300 with the
        /// defaults.
        /// </summary>
        public static readonly DBAppSetting<int> ServerTimeOutLimit = new DBAppSetting<int>(nameof(ServerTimeOutLimit), 300,
            "The longest time in seconds any report may take to fetch its data.", DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingGroupEnum.cPort);

        public static readonly DBAppSetting<string> ExcelMergeDataWorksheetName = new DBAppSetting<string>(nameof(ExcelMergeDataWorksheetName), "Data",
            "The worksheet of an Excel report template that the report data is written to.", DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.cPort);

        /// <summary>
        /// Null by default: the standard template folder is used.
        /// </summary>
        public static readonly DBAppSetting<string> ExcelMergeTemplatePath = new DBAppSetting<string>(nameof(ExcelMergeTemplatePath), null,
            "The template folder of the Excel report templates. If empty, the standard folder is used.", DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.cPort, emptyIsDefault: true);
    }
}
