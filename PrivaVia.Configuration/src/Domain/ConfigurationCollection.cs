/*
 * Keeps configuration entries as separate app-setting and section lists, filled from two typed
 * sequences or one mixed sequence, and rejoins them through All.
 */
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Configuration.Domain
{
    public class ConfigurationCollection
    {
        public ConfigurationCollection(IEnumerable<ConfigurationAppSetting> appSettings, IEnumerable<ConfigurationSection> sections)
        {
            AppSettings = appSettings.ToList();
            Sections = sections.ToList();
        }

        public ConfigurationCollection(IEnumerable<ConfigurationBase> settings)
        {
            // OfType drops entries of any other ConfigurationBase kind, and the input is
            // enumerated twice.
            AppSettings = settings.OfType<ConfigurationAppSetting>().ToList();
            Sections = settings.OfType<ConfigurationSection>().ToList();
        }

        public List<ConfigurationAppSetting> AppSettings { get; private set; }
        public List<ConfigurationSection> Sections { get; private set; }

        public List<ConfigurationBase> All
        {
            get
            {
                // Each read returns a new list with app settings before sections, so changing it
                // leaves both stored lists untouched.
                List<ConfigurationBase> all = new List<ConfigurationBase>(AppSettings);
                all.AddRange(Sections);
                return all;
            }
        }
    }
}
