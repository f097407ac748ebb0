/*
 * Writes a ServerMeta.config one folder above the executable's folder, runs
 * Log4NetConfiguration.Configure for an application name, and checks the log4net global properties
 * it sets, including derived and defaulted values. The file is deleted again in a finally block.
 */
using System;
using System.IO;
using log4net;
using PrivaVia.F2.Logging;
using PrivaVia.Utility;
using Xunit;

namespace PrivaVia.Tests.SelfService
{
    [Collection("AppSettingsProvider")] // Configure re-initialises AppSettingsProvider
    public class F2StartupTests
    {
        [Fact]
        public void ServerMeta_config_becomes_the_log4net_properties()
        {
            // ServerMeta.config is looked for above the directory the program runs from.
            string path = Path.Combine(FileUtils.ExecutableDirectory.Parent.FullName, "ServerMeta.config");
            // LoggingServerPort is deliberately not a number, and no SMTPPort key is given, so the
            // test also covers how missing and unparsable values are handled.
            File.WriteAllText(path, "<?xml version=\"1.0\"?><configuration><appSettings>" +
                "<add key=\"Customer\" value=\"Acme\" /><add key=\"Environment\" value=\"Test\" /><add key=\"LogDir\" value=\"~/Logs\" />" +
                "<add key=\"AlertMailReceiver\" value=\"ops@example.org,dev@example.org\" /><add key=\"AlertMailSender\" value=\"f2@example.org\" />" +
                "<add key=\"SMTPServer\" value=\"localhost\" /><add key=\"LoggingServer\" value=\"localhost\" /><add key=\"LoggingServerPort\" value=\"abc\" />" +
                "</appSettings></configuration>");
            try
            {
                // The name passed in becomes the ApplicationName property and the last folder of
                // the log directory.
                Log4NetConfiguration.Configure("SelfServiceTest");

                Assert.Equal("SelfServiceTest", GlobalContext.Properties["ApplicationName"]);
                Assert.Equal("Acme", GlobalContext.Properties["Customer"]);
                // The "~" in ~/Logs stands for the folder holding ServerMeta.config, and the
                // application name is appended, giving that folder + "/Logs" + the separator +
                // "SelfServiceTest".
                Assert.Equal(Path.Combine(Path.GetDirectoryName(path) + "/Logs", "SelfServiceTest"), GlobalContext.Properties["LogDir"]);
                Assert.Equal("ops@example.org,dev@example.org", GlobalContext.Properties["AlertMailReceiver"]);
                Assert.Equal("localhost", GlobalContext.Properties["SMTPServer"]);
                // Without an SMTPPort key the property is set to the default "25".
                Assert.Equal("25", GlobalContext.Properties["SMTPPort"]);
                // A port that is not a number leaves the logging server out.
                Assert.Null(GlobalContext.Properties["LoggingServerPort"]);
            }
            finally
            {
                // Removing the file keeps it from being read by later tests or runs.
                File.Delete(path);
            }
        }
    }
}
