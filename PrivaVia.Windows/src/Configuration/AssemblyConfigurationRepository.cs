/*
 * Keeps one process-wide list of assemblies, each tagged with the contract name it provides, and
 * answers lookups by that name as names, loaded assemblies or matching files on disk. The list is
 * resolved on the first lookup: the configuration file wins, then the list given to
 * SetAssemblyList, then an empty list. Once resolved it is fixed, so SetAssemblyList must run
 * before any lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PrivaVia.Log;

namespace PrivaVia.Windows.Configuration
{
    /// <summary>
    /// Lookups compare Implements with plain == (ordinal, case-sensitive), so the factories keep
    /// the three contract spellings in one place.
    /// </summary>
    public class AssemblySpec
    {
        public string Name { get; }

        public string Implements { get; }

        public AssemblySpec(string name, string implements)
        {
            Name = name;
            Implements = implements;
        }

        public static AssemblySpec ForDomainEvents(string name) => new AssemblySpec(name, "DomainEvents");

        public static AssemblySpec ForApplicationListeners(string name) => new AssemblySpec(name, "IApplicationListener");

        public static AssemblySpec ForThemes(string name) => new AssemblySpec(name, "IThemeStyleManager");
    }

    public static class AssemblyConfigurationRepository
    {
        static ILog logger = LogManager.GetLogger(typeof(AssemblyConfiguration));

        /// <summary>
        /// Read only at resolution time, and only if the configuration yields null.
        /// </summary>
        private static List<AssemblySpec> assembliesSpecifiedInCode;

        private static List<AssemblySpec> resolvedAssemblies;

        /// <summary>
        /// The first read caches its result in resolvedAssemblies, and every later read returns
        /// that same list, even if it is empty.
        /// </summary>
        private static List<AssemblySpec> Assemblies
        {
            get
            {
                if (resolvedAssemblies != null)
                    return resolvedAssemblies;

                resolvedAssemblies = AssemblyConfiguration.ReadFromConfig() ?? assembliesSpecifiedInCode ?? new List<AssemblySpec>();

                return resolvedAssemblies;
            }
        }

        /// <summary>
        /// ToList copies the sequence, so later changes to the caller's collection have no effect;
        /// a second call before the first lookup replaces the earlier list.
        /// </summary>
        public static void SetAssemblyList(IEnumerable<AssemblySpec> assemblies)
        {
            if (resolvedAssemblies != null)
                throw new ApplicationException("Assembly list has already been initialized, it cannot be changed");

            assembliesSpecifiedInCode = assemblies.ToList();
        }

        /// <summary>
        /// As an iterator, nothing runs, not even the lookup, until enumeration starts. Each
        /// configured name is used as a Directory.GetFiles search pattern in the base directory; if
        /// the lookup throws or finds nothing, the patterns fall back to *.dll and *.exe. A file
        /// matching two patterns is yielded twice.
        /// </summary>
        public static IEnumerable<string> GetAssemblyFilenames(string interfaceName, bool includeExtensions)
        {
            List<string> assemblyFiles = null;

            try
            {
                assemblyFiles = GetAssemblyNames(interfaceName);
            }
            catch (Exception ex)
            {
                logger.Error("Error in assembly configuration. Returning all assembly filenames instead, which affects performance.", ex);
            }

            if (assemblyFiles == null || assemblyFiles.Count == 0)
                assemblyFiles = new List<string>(["*.dll", "*.exe"]);

            foreach (var pattern in assemblyFiles)
            {
                foreach (var assemblyFilename in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, pattern))
                    yield return assemblyFilename;
            }

            // Only the top level of the Extensions folder is searched, and only for *.dll.
            if (includeExtensions)
            {
                var extensionPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Extensions");
                if (Directory.Exists(extensionPath))
                {
                    foreach (var assemblyFilename in Directory.GetFiles(extensionPath, "*.dll"))
                        yield return assemblyFilename;
                }
            }
        }

        /// <summary>
        /// Names come back in list order with duplicates kept; an unknown contract gives an empty
        /// list, not null.
        /// </summary>
        public static List<string> GetAssemblyNames(string interfaceName)
        {
            var filteredAssemblies = new List<string>();
            foreach (var assembly in Assemblies)
                if (assembly.Implements == interfaceName)
                    filteredAssemblies.Add(assembly.Name);

            return filteredAssemblies;
        }

        public static List<Assembly> GetAssemblyInstances(string interfaceName)
        {
            var filteredAssemblies = new List<Assembly>();
            foreach (var assemblyRec in Assemblies)
            {
                if (assemblyRec.Implements == interfaceName)
                {
                    // The first load failure aborts the whole call with the cause as inner
                    // exception, so no partial list is returned.
                    try
                    {
                        var assembly = Assembly.Load(assemblyRec.Name);
                        filteredAssemblies.Add(assembly);
                    }
                    catch (Exception ex)
                    {
                        throw new ArgumentException(
                            $"Could not load assembly '{assemblyRec.Name}' implementing '{assemblyRec.Implements}' as specified in the configuration file's 'assemblyConfiguration' section.",
                            ex);
                    }
                }
            }

            return filteredAssemblies;
        }
    }
}
