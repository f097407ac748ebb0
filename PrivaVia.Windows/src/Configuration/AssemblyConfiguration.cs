using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace PrivaVia.Windows.Configuration
{
    /// <summary>
    /// The configuration file's 'assemblyConfiguration' section:
    /// &lt;assemblyConfiguration&gt;&lt;add name="PrivaVia" implements="DomainEvents" /&gt;&lt;/assemblyConfiguration&gt;.
    /// </summary>
    public class AssemblyConfiguration : ConfigurationSection
    {
        public const string SectionName = "assemblyConfiguration";

        /// <summary>
        /// The empty name lets the add elements sit directly under the section.
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public AssemblyElementCollection Assemblies => (AssemblyElementCollection)base[""];

        /// <summary>
        /// The assemblies of the section, or null when the configuration file has none.
        /// </summary>
        public static List<AssemblySpec> ReadFromConfig()
        {
            var section = ConfigurationManager.GetSection(SectionName) as AssemblyConfiguration;
            return section?.Assemblies.Cast<AssemblyElement>().Select(a => new AssemblySpec(a.Name, a.Implements)).ToList();
        }
    }

    public class AssemblyElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement() => new AssemblyElement();

        /// <summary>
        /// Keyed on name and implements together, so one assembly may be listed once for each
        /// implements value.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element) => ((AssemblyElement)element).Name + "|" + ((AssemblyElement)element).Implements;
    }

    public class AssemblyElement : ConfigurationElement
    {
        /// <summary>
        /// Both attributes are required; a missing one fails when the section is loaded.
        /// </summary>
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name => (string)this["name"];

        [ConfigurationProperty("implements", IsRequired = true)]
        public string Implements => (string)this["implements"];
    }
}
