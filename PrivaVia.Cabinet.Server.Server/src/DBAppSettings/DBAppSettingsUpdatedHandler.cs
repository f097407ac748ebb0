/*
 * Handles DBAppSettingsUpdated bus messages by passing the changed values to the registered
 * setting cache. The cache is resolved on every access. When the container has no cache component,
 * the ComponentNotFoundException is logged at debug level and turned into null, so the message is
 * ignored.
 */
using PrivaVia.Castle;
using PrivaVia.DBAppSettings;
using PrivaVia.DBAppSettings.Messages;
using Castle.MicroKernel;
using log4net;
using Rebus.Handlers;
using System.Threading.Tasks;

namespace PrivaVia.Cabinet.Server.Server.DBAppSettings
{
	public class DBAppSettingsUpdatedHandler : IHandleMessages<DBAppSettingsUpdated>
	{
		private static ILog _logger = LogManager.GetLogger( typeof( DBAppSettingsUpdatedHandler ) );

		private IDBAppSettingCache DBAppSettingCache
		{
			get
			{
				IDBAppSettingCache obj = null;
				try
				{
					// We want to silence the ComponentNotFoundException which means there was no cache!
					obj = ObjectContainer.PrivaViaInstance.Resolve<IDBAppSettingCache>();
				}
				catch ( ComponentNotFoundException e )
				{
					_logger.DebugFormat( "No DBAppSetting cache was found, the event will not be handled. Error: {0}", e.Message );
				}
				return obj;
			}
		}

		public Task Handle( DBAppSettingsUpdated message )
		{
			// The property is read twice, so when a cache exists it is resolved twice for each
			// message.
			if ( DBAppSettingCache != null )
				DBAppSettingCache.DBAppSettingsChanged( message.DBAppSettings );
			return Task.CompletedTask;
		}
	}
}
