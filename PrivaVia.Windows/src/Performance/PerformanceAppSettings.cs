namespace PrivaVia.Windows.Performance
{
    using PrivaVia.Utility;

    /// <summary>
    /// <para>The following settings are available on all PrivaVia apps:</para>
    ///
    /// <para><see cref="PerformanceCountersEnabled"/> - Enables performance counters.</para>
    /// </summary>
    public static class PerformanceAppSettings
    {
        #region Default Performance Settings

        /// <summary>Enables performance counters.</summary>
        public static readonly AppSetting<bool> PerformanceCountersEnabled = new AppSetting<bool>("Performance.PerformanceCountersEnabled", false);

        #endregion
    }
}
