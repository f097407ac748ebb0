/*
 * Resolves type names to Type objects read through a MetadataLoadContext, so the types are
 * inspected as metadata rather than loaded to run. One directory drives everything. It comes from
 * the "ExecutingAssemblyPath" app setting, or from the executing assembly's folder when that
 * setting is empty. It feeds both the lazily built resolver and the file lookup for named
 * assemblies. Two concurrent caches keep resolved types, one keyed by the full name string and one
 * by an (assembly, type) pair, and each is emptied whole once it grows past 100 entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Configuration;

namespace PrivaVia.Pdf.Common
{
    class CommonUtils
    {
        /// <summary>
        /// Cache for the one-argument GetReflectionOnlyType, keyed by the exact string passed in;
        /// types found through the executing-assembly fallback are never stored here.
        /// </summary>
        private static ConcurrentDictionary<string, Type> typeMapAqn = new ConcurrentDictionary<string, Type>();
        /// <summary>
        /// Cache for the two-argument overload; Tuple compares by value, so equal (assembly, type)
        /// pairs hit the same entry.
        /// </summary>
        private static ConcurrentDictionary<Tuple<string, string>, Type> typeMap = new ConcurrentDictionary<Tuple<string, string>, Type>();
        /// <summary>
        /// Limit above which a cache is cleared entirely rather than trimmed.
        /// </summary>
        const int typeMapMaxLoad = 100;

        public static string GetExecutingAssemblyPath()
        {
            // Assembly path of executing process by default.
            string configPath = ConfigurationManager.AppSettings["ExecutingAssemblyPath"];

            // A missing or empty setting falls back to the directory of the executing assembly's
            // Location.
            string executionPath = !string.IsNullOrEmpty(configPath) ?
                                   configPath :
                                   Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            return executionPath;
        }

        static void TypeMapLimitSize<TK, TV>(ConcurrentDictionary<TK, TV> map)
        {
            // Called just before an add, so a map can reach 101 entries: at 100 nothing is cleared
            // and the add makes 101, then the next add clears it first and leaves 1.
            if (map.Count > typeMapMaxLoad)
            {
                map.Clear();
            }
        }

        // Loads a type from the executing assembly, using reflection only
        private static Type GetFromExecutingAssembly(string typeName)
        {
            // The name goes through the metadata context, so the executing assembly's file must be
            // among the files the resolver was built with. Passing true to GetType makes a missing
            // type throw instead of returning null.
            AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();
            Assembly assembly = metadataContext.Value.LoadFromAssemblyName(assemblyName);
            return assembly.GetType(typeName, true);
        }

        // Adds ability to convert assembly qualified names to type
        public static Type GetReflectionOnlyType(string aqn)
        {
            Type result;
            if (typeMapAqn.TryGetValue(aqn, out result))
                return result;

            var executionPath = GetExecutingAssemblyPath();
            string[] typeParts = aqn.Split(new[] { ',' }, 2);

            // A bare type name with no comma is looked up in the executing assembly, and the
            // result is not cached.
            if (typeParts.Length == 1)
                return GetFromExecutingAssembly(aqn);

            AssemblyName asmName = new AssemblyName(typeParts[1].Trim());

            // Try first with dll extension.
            string dllName = Path.Combine(executionPath, asmName.Name);
            string assemblyFile = null;

            // For Name "MyLib" this tries MyLib.dll first and then MyLib.exe in the configured
            // directory.
            if (File.Exists(dllName + ".dll"))
                assemblyFile = dllName + ".dll";
            else if (File.Exists(dllName + ".exe"))
                assemblyFile = dllName + ".exe";

            if (assemblyFile != null)
            {
                Assembly assembly = metadataContext.Value.LoadFromAssemblyPath(assemblyFile);
                result = assembly.GetType(typeParts[0], true);
            }
            else // Probably part of the Executing Assembly.
            {
                // Neither file exists, so only the type part is used against the executing
                // assembly, and the result is not cached.
                return GetFromExecutingAssembly(typeParts[0]);
            }

            // TryAdd leaves an entry alone if another thread already added the same key.
            TypeMapLimitSize(typeMapAqn);
            typeMapAqn.TryAdd(aqn, result);
            return result;
        }

        // Loads a type from an explicit assembly, using reflection only
        public static Type GetReflectionOnlyType(string assemblyName, string typeName)
        {
            Type result;
            if (typeMap.TryGetValue(Tuple.Create(assemblyName, typeName), out result))
                return result;

            var executionPath = GetExecutingAssemblyPath();
            // assemblyName is joined to the directory as a file name, so it must match the file on
            // disk, extension included, e.g. "MyLib.dll".
            var assembly = metadataContext.Value.LoadFromAssemblyPath(Path.Combine(executionPath, assemblyName));
            result = assembly.GetType(typeName, true);

            TypeMapLimitSize(typeMap);
            typeMap.TryAdd(Tuple.Create(assemblyName, typeName), result);
            return result;
        }

        /// <summary>
        /// Built once, on first use, with the directory read at that moment. Its resolver knows
        /// every DLL in the runtime directory and every DLL and EXE in the assembly directory.
        /// Passing null leaves the choice of core assembly to MetadataLoadContext.
        /// </summary>
        private static Lazy<MetadataLoadContext> metadataContext = new Lazy<MetadataLoadContext>(() =>
        {
            var directory = GetExecutingAssemblyPath();

            // Get dlls from framework and exe/dll directory
            var runtimePath = RuntimeEnvironment.GetRuntimeDirectory();
            List<string> paths = new();
            paths.AddRange(Directory.GetFiles(runtimePath, "*.dll"));
            paths.AddRange(Directory.GetFiles(directory, "*.dll"));
            paths.AddRange(Directory.GetFiles(directory, "*.exe"));

            var resolver = new PathAssemblyResolver(paths);
            return new MetadataLoadContext(resolver, null);
        });
    }
}
