namespace PrivaVia.Cabinet.Server.Server.CPort.ReportFoundation.Parsers
{
    using PrivaVia.Utility;
    using global::CPort.Domain.Foundation;

    /// <summary>
    /// Class that parses all custom Report Foundations
    /// <para>Is initialized as a singleton that will permanently be in memory until the server shuts down</para>
    /// </summary>
    /// <remarks>TASK MANAGEMENT records exists for this class</remarks>
    internal sealed class CustomReportFoundationParser : ReportFoundationParser<CustomFoundationDefinition>
    {
        /// <summary>
        /// Resolved from application settings on each read and mapped to a server path; the
        /// constructor reads it once.
        /// </summary>
        public static string CustomReportsDirectory
            => FileUtils.MapToServerPath((string)CPortDBAppSettings.CustomFoundationsDir, null, null);

        public CustomReportFoundationParser()
            : base(CustomReportsDirectory)
        {
        }
    }
}
