/*
 * Works out a queue name prefix on a developer machine by asking the Perforce command-line client
 * for all workspaces and picking the one whose root folder holds the running application. The
 * prefix is computed once, lazily, on the first read of Prefix, and IsDevel is true whenever a
 * prefix was found. The prefix stays null if p4 cannot start, if no workspace matches or if the
 * output cannot be parsed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Rebus.Bus;
using Rebus.Exceptions;
using Rebus.Transport;
using Rebus.Pipeline;
using PrivaVia.Log;
using PrivaVia.Utility;

namespace PrivaVia.Rebus
{
    /// <summary>
    /// Utility operations for rebus
    /// </summary>
    public static class RebusEndpointPrefixHelper
    {
        private static ILog logger = LogManager.GetLogger(typeof(RebusEndpointPrefixHelper));
        private static AppSetting<string> IgnoredWorkspaces = new AppSetting<string>("Rebus.IgnoredWorkspaces", null, trim: AppSetting.TrimSetting.EnableTrim);

        private static string InitPrefix()
        {
            using (var p4 = new Process())
            {
                p4.StartInfo.UseShellExecute = false;
                p4.StartInfo.FileName = "p4";
                // Asks for one output line per workspace in the form name,host,root.
                p4.StartInfo.Arguments = "-Ztag -F %client%,%Host%,%Root% clients";
                p4.StartInfo.RedirectStandardOutput = true;

                try
                {
                    p4.Start();
                }
                catch
                {
                    return null;
                }

                // Optional regular expression from Rebus.IgnoredWorkspaces; workspaces whose names
                // match it are skipped.
                var ignoredWorkspaces = IgnoredWorkspaces.Value == null ? null : new Regex(IgnoredWorkspaces.Value);

                try
                {
                    var ourpath = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory).TrimEnd('\\') + "\\";

                    string textLine;
                    while ((textLine = p4.StandardOutput.ReadLine()) != null)
                    {
                        // Splitting into at most three parts keeps a root path that contains
                        // commas whole; a line with fewer than three parts throws and ends in the
                        // catch below with a null result.
                        var arr = textLine.Split(new[] { ',' }, 3);
                        var sourceWorkspace = arr[0];
                        var sourceHost = arr[1];
                        var sourcePath = arr[2];

                        if (!Environment.MachineName.Equals(sourceHost, StringComparison.OrdinalIgnoreCase))
                            continue;

                        if (ignoredWorkspaces != null && ignoredWorkspaces.IsMatch(sourceWorkspace))
                        {
                            continue;
                        }

                        // A trailing backslash on both paths stops root C:\ws\a from matching
                        // C:\ws\ab\. For example, workspace my.ws with root C:/ws/a and base
                        // C:\ws\a\bin\ gives the prefix Rebus.myws_.
                        sourcePath = sourcePath.Replace('/', '\\').TrimEnd('\\') + "\\";
                        if (ourpath.StartsWith(sourcePath, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return "Rebus." + sourceWorkspace.Replace(".", string.Empty) + "_";
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Warn($"Failed parsing p4 output", e);

                    return null;
                }
            }

            return null;
        }

        static Lazy<string> prefix = new Lazy<string>(InitPrefix);

        /// <summary>
        /// Gets a queue prefix derived from current workspace name and path. Used to avoid
        /// dev code stealing messages from other devs.
        /// </summary>
        public static string Prefix => prefix.Value;
        public static bool IsDevel => Prefix != null;
    }
}
