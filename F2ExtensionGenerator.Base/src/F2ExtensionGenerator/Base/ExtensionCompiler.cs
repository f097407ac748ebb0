/*
 * Compiles generated extension sources into DLLs in two stages, one assembly per group key.
 * CompileCommonCode builds each group's model sources into F2Extensions.Common.{key}.dll in the
 * common binary directory. CompileMvcCode then copies that DLL to the web binary directory and
 * compiles the web sources against it, so the common stage must finish first for the same groups.
 * Both stages compile groups in parallel with one shared CSharpCodeProvider and gather results
 * under a lock, so the returned list follows completion order, not dictionary order.
 */
using log4net;
using Microsoft.CSharp;
using System.IO;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace F2ExtensionGenerator.Base
{
    public class ExtensionCompiler
    {
        public GeneratorConfiguration Configuration { get; private set; }

        public ExtensionCompiler(GeneratorConfiguration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// Each extension name contributes "{name}Model.cs" and "{name}ExtensionModel.cs" from the
        /// common source directory. For example, names A and B give AModel.cs, BModel.cs,
        /// AExtensionModel.cs and BExtensionModel.cs, and Union drops any repeated path. Compiler
        /// errors are reported in each CompilerResults.Errors rather than thrown, so callers must
        /// inspect the returned list.
        /// </summary>
        public List<CompilerResults> CompileCommonCode(IDictionary<long, List<string>> groupedExtensions)
        {
            var provider = new CSharpCodeProvider();
            var results = new List<CompilerResults>();

            Parallel.ForEach(groupedExtensions, group =>
            {
                var sources = group.Value.Select(ext => Path.Combine(Configuration.CommonSourceDirectory, string.Concat(ext, "Model.cs"))).Union(group.Value.Select(ext => Path.Combine(Configuration.CommonSourceDirectory, string.Concat(ext, "ExtensionModel.cs")))).ToArray();

                CompilerParameters parameters = new CompilerParameters(GetReferencedAssemblies(false)) { IncludeDebugInformation = true };
                // CompileMvcCode reads this exact path, so the two file name patterns must stay in
                // step.
                parameters.OutputAssembly = Path.Combine(Configuration.CommonBinaryDirectory, $"F2Extensions.Common.{group.Key}.dll");
                parameters.IncludeDebugInformation = false;

                CompilerResults result = provider.CompileAssemblyFromFile(parameters, sources);

                // List<T> is not safe for concurrent Add, and the Parallel.ForEach bodies run on
                // several threads.
                lock (results)
                {
                    results.Add(result);
                }
            });

            return results;
        }

        /// <summary>
        /// Needs the common DLL for every key; File.Copy throws if it is missing, which ends the
        /// parallel loop with an AggregateException.
        /// </summary>
        public List<CompilerResults> CompileMvcCode(IDictionary<long, List<string>> groupedExtensions)
        {
            var results = new List<CompilerResults>();
            var provider = new CSharpCodeProvider();
            Parallel.ForEach(groupedExtensions, group =>
            {
                List<string> sources = new List<string>();
                List<string> libraries = new List<string>();
                List<string> resources = new List<string>();

                // Overwrites any older copy so the web directory holds the same common assembly
                // that the MVC code is compiled against.
                File.Copy(Path.Combine(
                    Configuration.CommonBinaryDirectory,$"F2Extensions.Common.{group.Key}.dll"), 
                    Path.Combine(Configuration.WebBinaryDirectory, $"F2Extensions.Common.{group.Key}.dll"), true);

                // Each name adds "{name}.cs" and "{name}ProcessInformation.cs" from the web source
                // directory, plus a reference to the group's common DLL.
                foreach (string name in group.Value)
                {
                    sources.Add(Path.Combine(Configuration.WebSourceDirectory, name + ".cs"));
                    sources.Add(Path.Combine(Configuration.WebSourceDirectory, name + "ProcessInformation.cs"));

                    libraries.Add(
                        Path.Combine(Configuration.CommonBinaryDirectory, $"F2Extensions.Common.{group.Key}.dll"));

                    // A .resources file is optional; it is embedded only when it exists, so a name
                    // without one still compiles.
                    if (File.Exists(Path.Combine(Configuration.WebSourceDirectory, name + "ProcessInformation.resources")))
                        resources.Add(Path.Combine(Configuration.WebSourceDirectory, name + "ProcessInformation.resources"));
                }
                // Adds the base references and the three front-end assemblies after the group's
                // common DLL.
                libraries.AddRange(GetReferencedAssemblies(true));
                var parameters = new CompilerParameters(libraries.ToArray());
                parameters.EmbeddedResources.AddRange(resources.ToArray());
                parameters.OutputAssembly = Path.Combine(Configuration.WebBinaryDirectory, $"F2Extensions.Mvc.{group.Key}.dll");
                var result = provider.CompileAssemblyFromFile(parameters, sources.ToArray());

                lock (results)
                {
                    results.Add(result);
                }
            });

            return results;
        }

        /// <summary>
        /// The framework assemblies are given by file name only; the others are joined to
        /// LibrariesDirectory with a backslash, so that setting should have no trailing separator.
        /// </summary>
        private string[] GetReferencedAssemblies(bool includeFrontendAssemblies)
        {
            var assemblies = new List<string>{"System.dll",
                "System.ComponentModel.DataAnnotations.dll",
                "System.Core.dll", 
                "System.Xml.dll", 
                "netstandard.dll", 
                Configuration.LibrariesDirectory + "\\PrivaVia.dll",
                Configuration.LibrariesDirectory + "\\Newtonsoft.Json.dll"
            }; 

            if (includeFrontendAssemblies)
            {
                    assemblies.Add(Configuration.LibrariesDirectory + "\\PrivaVia.F2.SelfService.Mvc.dll");
                    assemblies.Add(Configuration.LibrariesDirectory + "\\PrivaVia.F2.SelfService.FrontEnd.dll");
                    assemblies.Add(Configuration.LibrariesDirectory + "\\PrivaVia.F2.SelfService.FrontEnd.MyCases.dll");
            }
            return assemblies.ToArray();
        }
    }
}
