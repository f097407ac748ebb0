namespace PrivaVia.Cabinet.Server.Server.CPort.ReportFoundation.Parsers
{
    using PrivaVia.Utility;
    using global::CPort.Domain.Foundation;

    /// <summary>
    /// Class that parses all standard Report Foundations
    /// <para>Is initialized as a singleton that will permanently be in memory until the server shuts down</para>
    /// </summary>
    /// <remarks>TASK MANAGEMENT records exists for this class</remarks>
    internal sealed class StandardReportFoundationParser : ReportFoundationParser<StandardFoundationDefinition>
    {
        /// <summary>
        /// Read from application settings and mapped to a server path when the parser is
        /// constructed.
        /// </summary>
        private static string StandardFoundationDirectory 
            => FileUtils.MapToServerPath((string)CPortDBAppSettings.StandardFoundationsDir, null, null);

        public StandardReportFoundationParser() 
            : base(StandardFoundationDirectory)
        {
        }
    }
}
