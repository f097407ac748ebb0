/*
 * Runs DBAppSettingsService requests for the standalone application inside a Rebus sync
 * transaction scope and a database transaction. Each public method passes a lambda to DoRequest
 * that stores the service's result in a local variable, then returns that local. The service is
 * created on first use and reused for the life of this instance.
 */
using PrivaVia.DBAppSettings;
using PrivaVia.DBAppSettings.Args;
using PrivaVia.DBAppSettings.DTOs;
using PrivaVia.Database;
using PrivaVia.Rebus;
using PrivaVia.Windows.ErrorHandling;
using log4net;
using System;


namespace PrivaVia.Cabinet.Server.Server.DBAppSettings
{
	/// <summary>
	/// Used by the dbappsettings standalone application, to run outside of the normal F2 environment.
	/// </summary>
	public class DBAppSettingsStandaloneService : IDBAppSettingsServiceWrapper
	{
		private delegate void Executer();

		private DBAppSettingsService _dbAppSettingsService;

		private DBAppSettingsService DBAppSettingsService
		{
			get
			{
				if ( _dbAppSettingsService == null )
					_dbAppSettingsService = new DBAppSettingsService();
				return _dbAppSettingsService;
			}
		}

		private void DoRequest( Executer executer )
		{
			var dbHandler = new DBHandler();
			
			// Complete is reached only after the database work returns normally. On an exception,
			// the coordinator is disposed without Complete, the error is handed to
			// LockedFilesUtility with a logger callback, and then it is rethrown with its stack
			// intact.
			using ( var coordinator = RebusTransactionManager.StartSync() )
			{
				try
				{
					dbHandler.ExecuteInTransaction( () => { executer(); }, null, null );
					coordinator.Complete();
				}
				catch ( Exception ex )
				{
					LockedFilesUtility.LogProcessesWithLockOnFilesFromExceptionFromErrorHandling( ex, ( msg, pex ) => Logger.Error( msg, pex ) );
					throw;
				}
			}
		}

		private static readonly ILog Logger = LogManager.GetLogger( typeof( DBAppSettingsStandaloneService ) );


		public DBAppSettingLogDTO GetDBAppSettingLog( GetDBAppSettingLogArgs args )
		{
			DBAppSettingLogDTO res = null;
			DoRequest( () =>
			{
				res = DBAppSettingsService.GetDBAppSettingLog( args );
			} );
			return res;
		}

		public DBAppSettingsDTO GetDBAppSettings()
		{
			DBAppSettingsDTO res = null;
			DoRequest( () =>
			{
				res = DBAppSettingsService.GetDBAppSettings();
			} );
			return res;
		}

		public DBAppSettingsDTO UpdateDBAppSettings( MassUpdateDBAppSettingArgs args )
		{
			DBAppSettingsDTO res = null;
			DoRequest( () =>
			{
				// Uses the default flag, so the lock and privilege checks run inside the
				// transaction, and any exception, including a confirmation request, escapes before
				// Complete.
				res = DBAppSettingsService.UpdateDBAppSettings( args );
			} );
			return res;
		}
	}
}
