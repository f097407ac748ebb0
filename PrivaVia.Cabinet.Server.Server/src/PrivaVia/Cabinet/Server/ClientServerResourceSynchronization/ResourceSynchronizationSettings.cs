/*
 * Reads the ResourceSynchronizationSettings configuration section.
 * ClientServerResourceSynchronizer joins its Paths.BasePath to the application directory to find
 * the resource files.
 */
using PrivaVia.Windows.Configuration;
using System.Configuration;

namespace PrivaVia.Cabinet.Server.ClientServerResourceSynchronization
{
	public class ResourceSynchronizationSettings : ConfigurationSettingsBase<ResourceSynchronizationSettings>
	{
		protected static ResourceSynchronizationSettings _settings;
		public static ResourceSynchronizationSettings Settings
		{
			get
			{
				if (_settings == null)
				{
					_settings = (ResourceSynchronizationSettings)ConfigurationManager.GetSection(typeof(ResourceSynchronizationSettings).Name);
				}
				// A missing section is not cached, so each access retries the lookup and gets a
				// new default instance.
				if (_settings == null) return new ResourceSynchronizationSettings();
				return _settings;
			}
		}

		[ConfigurationProperty("Paths", IsRequired = false)]
		public PathsElement Paths
		{
			#region implemented by SmartGenerator PropertyElement
			get
			{
				return this["Paths"] != null ? ((PathsElement)this["Paths"]) : new PathsElement();
			}
			#endregion
		}
		public class PathsElement : ConfigurationElement
		{

			[ConfigurationProperty("BasePath", IsRequired = false)]
			public string BasePath
			{
				get
				{
					// An empty BasePath yields Resources\, so resources default to that folder
					// under the application directory.
					return ((string)(this["BasePath"])) == "" ? @"Resources\" : ((string)(this["BasePath"]));
				}
				set
				{
					this["BasePath"] = value;
				}
			}

		}
	}
}
