using System;
using System.Xml.Serialization;
using PrivaVia.F2.Logging;
using PrivaVia.F2.StandaloneParser;
using Environment = System.Environment;


namespace PrivaVia.F2.TaskGuideValidator
{
    class Program
    {
        /// <summary>
        /// Logging and container setup must precede the argument overrides and the parser
        /// construction, which depend on registered services.
        /// </summary>
        static void Main(string[] args)
        {
            Log4NetConfiguration.Configure();
            ApplicationStartUtility.SetUp();

            ApplicationStartUtility.OverwriteAppSettings(args);


            var parser = new ParserUtility();
            var serializer = new XmlSerializer(typeof(StandaloneParserResult));
            // The report is written as XML to standard output.
            serializer.Serialize(Console.Out, parser.ValidateConfigs());
        }
    }
}
