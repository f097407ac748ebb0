/*
 * Checks that every argument names an existing folder, then configures logging, registers
 * services, applies the folder overrides and writes the validation result as XML to standard
 * output. A missing folder stops the run with exit code 1. Validation problems appear only inside
 * the XML, not in the exit code.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.F2.Logging;
using PrivaVia.F2.StandaloneParser;
using Environment = System.Environment;


namespace PrivaVia.F2.TaskGuideValidator
{
    class Program
    {
        static void Main(string[] args)
        {
            // The parsers create a missing folder and would report it as valid.
            foreach (var dir in args.Where(a => !Directory.Exists(a)))
            {
                Console.Error.WriteLine($"The folder '{dir}' does not exist.");
                Environment.Exit(1);
            }

            Log4NetConfiguration.Configure();
            ApplicationStartUtility.SetUp();

            ApplicationStartUtility.OverwriteAppSettings(args);


            var parser = new ParserUtility();
            var serializer = new XmlSerializer(typeof(StandaloneParserResult));
            serializer.Serialize(Console.Out, parser.ValidateConfigs());
        }
    }
}
