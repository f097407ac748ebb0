using System.Configuration;

namespace PrivaVia.Windows.Configuration
{
    /// <summary>
    /// Base of a settings section of the configuration file, read by its class T.
    /// </summary>
    public abstract class ConfigurationSettingsBase<T> : ConfigurationSection where T : ConfigurationSettingsBase<T>
    {
    }
}
