/*
 * Serves the DBAppSettings admin window: listing the settings the current user may see, applying
 * batched edits, clones and deletions, and reading per-setting change logs. Runtime metadata such
 * as privileges, flags and custom types comes from the container's IDBAppSettingsInfo, while rows
 * are read and written through a new DBAppSettingHandler in each method. UpdateDBAppSettings
 * checks the editor lock, converts custom-type arguments and applies each change through
 * UpdateDBAppSettingHelper. It then raises change events that may ask for user confirmation,
 * publishes the new values on the synchronous bus and returns a fresh listing.
 */
using PrivaVia.Castle;
using PrivaVia.Collections;
using PrivaVia.DBAppSettings;
using PrivaVia.DBAppSettings.Args;
using PrivaVia.DBAppSettings.DTOs;
using PrivaVia.DBAppSettings.Messages;
using PrivaVia.DBAppSettings.Utility;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Utility;
using PrivaVia.Windows.ErrorHandling;
using CuttingEdge.Conditions;
using log4net;
using Rebus.Bus;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.DBAppSettings
{
	public class DBAppSettingsService
	{
		private static readonly ILog Logger = LogManager.GetLogger( typeof( DBAppSettingsService ) );
		/// <summary>
		/// Localizes user-facing messages; extra arguments are used as format values, as in the
		/// reserved-keyword message below.
		/// </summary>
		private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

		/// <summary>
		/// Resolved from the container on every access rather than stored, so each use sees the
		/// instance registered at that moment.
		/// </summary>
		private IDBAppSettingsInfo DBAppSettingsInfo
		{
			get
			{
				return ObjectContainer.PrivaViaInstance.Resolve<IDBAppSettingsInfo>();
			}
		}

		private ConcurrentDictionary<string, Dictionary<long, string>> DBAppSettingCache
		{
			get
			{
				return ObjectContainer.PrivaViaInstance.Resolve<IDBAppSettingCache>().Cache;
			}
		}

		private CustomDBAppSettingsService _CustomDBAppSettingsService;
		private CustomDBAppSettingsService CustomDBAppSettingsService
		{
			get
			{
				if ( _CustomDBAppSettingsService == null )
					_CustomDBAppSettingsService = new CustomDBAppSettingsService();
				return _CustomDBAppSettingsService;
			}
		}

		private DBAppSettingLogEntryHandler _DBAppSettingLogEntryHandler;
		/// <summary>
		/// Built with UserInfo on first use, so log entries are tied to the user that was current
		/// at that point, or to the one passed to the constructor.
		/// </summary>
		private DBAppSettingLogEntryHandler DBAppSettingLogEntryHandler
		{
			get
			{
				if ( _DBAppSettingLogEntryHandler == null )
					_DBAppSettingLogEntryHandler = new DBAppSettingLogEntryHandler( UserInfo );
				return _DBAppSettingLogEntryHandler;
			}
		}

		private RolePrivilegeHandler _RolePrivilegeHandler;
		/// <summary>
		/// Like the log handler, created once per service instance for the user known at first use;
		/// every privilege check below goes through it.
		/// </summary>
		private RolePrivilegeHandler RolePrivilegeHandler
		{
			get
			{
				if ( _RolePrivilegeHandler == null )
					_RolePrivilegeHandler = new RolePrivilegeHandler( UserInfo );
				return _RolePrivilegeHandler;
			}
		}

		private EsdhUserInfo _UserInfo;
		/// <summary>
		/// Should only be used inside these procedures
		/// </summary>
		public EsdhUserInfo UserInfo
		{
			get
			{
				if ( _UserInfo == null )
					_UserInfo = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
				return _UserInfo;
			}
		}
		public DBAppSettingsService()
		{
		}

		/// <summary>
		/// Supplying the user here also fixes the user given to the privilege and log handlers that
		/// are created later.
		/// </summary>
		public DBAppSettingsService( EsdhUserInfo uinf )
			: this()
		{
			_UserInfo = uinf;
		}

		/// <summary>
		/// Guards the read entry points with the general DBAppSettings privilege, unlike
		/// CanEditDBAppSetting, which checks the privileges listed for a single setting.
		/// </summary>
		private void UserHasADBAppSettingPrivilegeCheck()
		{
			if ( !RolePrivilegeHandler.UserHasDBAppSettingPrivilege() )
				throw new AccessDeniedException( _( "You do not have the necessary rights to see or alter DBAppSettings" ) );
		}

		private void ValidateDBAppSetting( dynamic dbAppSetting )
		{
			dbAppSetting.ValidateValue();
		}

		private Hashtable GenerateHashtable( List<EnumTypeItem> enumTypeItems )
		{
			var hasTable = new Hashtable();
			foreach ( var eti in enumTypeItems )
				hasTable.Add( eti.Id, eti.Title );
			return hasTable;
		}

		private bool ValidateIds( Dictionary<int, DBAppSettingDTO> results, Hashtable names, string typeName, int dbAppSettingItemId, int enumTypeItemId )
		{
			if ( !results.ContainsKey( dbAppSettingItemId ) )
			{
				Logger.DebugFormat( "Could not find the DBAppSettingItem with id '{0}', the {1} can not be added", dbAppSettingItemId, typeName );
				return false;
			}
			if ( !names.ContainsKey( enumTypeItemId ) )
			{
				Logger.DebugFormat( "Could not find the {0} name with EnumTypeId '{1}', the {0} can not be added", typeName, enumTypeItemId );
				return false;
			}
			return true;
		}

		/// <summary>
		/// True if the user holds any one of the listed privilege types; a null list gives false,
		/// and so does an empty one because the loop finds nothing. For example, privileges [3, 7]
		/// pass when the user has type 7 alone.
		/// </summary>
		private bool CanEditDBAppSetting( List<int> privilegeTypes )
		{
			if ( privilegeTypes == null )
				return false;
			foreach ( var privilegeType in privilegeTypes )
			{
				if ( RolePrivilegeHandler.HasUserPrivilege( ( PrivilegeTypeType )privilegeType ) )
					return true;
			}
			return false;
		}

        /// <summary>
        /// Runs the general privilege check first, then skips test settings, settings without
        /// runtime info and hidden settings the user cannot edit; each remaining row is mapped to a
        /// DTO.
        /// </summary>
        public DBAppSettingsDTO GetDBAppSettings()
		{
			UserHasADBAppSettingPrivilegeCheck();
			var result = new DBAppSettingsDTO();

			var dbAppSettingHandler = new DBAppSettingHandler();
			var dbAppSettingItems = dbAppSettingHandler.GetDBAppSettingItems();

			foreach ( var dbAppSettingItem in dbAppSettingItems )
			{
				// The null-conditional makes a missing version count as not test, and ToLower
				// makes the match case-insensitive, so "Test" is skipped too.
				if ( dbAppSettingItem.ChangedInF2Version?.ToLower() == "test" )
					continue; // Exclude test DBAppSettings from the dbappsettings UI list

				DBAppSettingsRuntimeInfo runtimeInfo = null;
				if ( DBAppSettingsInfo.DBAppSettingsRuntimeInfo.ContainsKey( dbAppSettingItem.Name ) )
					runtimeInfo = ( DBAppSettingsRuntimeInfo )DBAppSettingsInfo.DBAppSettingsRuntimeInfo[dbAppSettingItem.Name];
				else
					// If there is no runtimeinfo it will probably cause an exception in the UI
					continue;

				/* Do not fetch hidden values for non-priviliged users */
				var canEditDBAppSetting = CanEditDBAppSetting( runtimeInfo?.Privileges );
				// Runtime info has been found by this point, so visibility comes down to the
				// hidden flag and the edit right. Example: HideFromUnderprivilegedUsers true and
				// no matching privilege skips the row.
				var shouldShowHiddenValue = ( runtimeInfo == null || !runtimeInfo.HideFromUnderprivilegedUsers || canEditDBAppSetting );
				if ( !shouldShowHiddenValue )
					continue;

				Type customDTOType = null;
				ICustomDBAppSettingDTO customDBAppSettingValue = null;
				// Custom-type settings also carry their DTO type name and, when the row has a
				// value, a DTO read for that row's target key without going through the cache.
				if ( ( runtimeInfo.IsCustomType )
					&& ( DBAppSettingsInfo.DBAppSettings.ContainsKey( dbAppSettingItem.Name ) )
					&& ( DBAppSettingsInfo.DBAppSettings[dbAppSettingItem.Name] != null ) )
				{
					// Accessed as dynamic, so DTOType and ValueWithTempTargetKeyWithoutCache are
					// bound at run time and a missing member fails only then.
					dynamic dbAppSetting = DBAppSettingsInfo.DBAppSettings[dbAppSettingItem.Name];
					customDTOType = dbAppSetting.DTOType;
					if ( dbAppSettingItem.Value != null )
					{
						if ( dbAppSetting.ValueWithTempTargetKeyWithoutCache(dbAppSettingItem.TargetKey) is ICustomDBAppSettingValueType customDBAppSettingValueType )
							customDBAppSettingValue = customDBAppSettingValueType.ToDTO();
					}
				}

				// customDTOTypeName stays null for settings that are not custom types or have no
				// registered setting object.
				result.DBAppSettings.Add( dbAppSettingItem.ToDBAppSettingDTO(
					canEdit: canEditDBAppSetting,
					runtimeInfo: runtimeInfo,
					customDTOTypeName: customDTOType?.Name,
					customDTOTypeValue: CustomDBAppSettingsUtil.SerializeCustomTypeValue( customDBAppSettingValue ) ) );
			}

			return result;
		}

		/// <summary>
		/// Runtime implementation of <see cref="CanEditDBAppSetting"/>, which checks <see cref="RolePrivilegeHandler"/> rights. <br/>
		/// Will throw if rights were not found
		/// </summary>
		private void CheckPrivilegeRights( List<int> privileges, int dbAppSettingId )
		{
			if ( !CanEditDBAppSetting( privileges ) )
			{
				// Carries a technical message with the staff id and setting id, plus a localized
				// message for the user.
				throw new AccessDeniedException( $"User with staffId {UserInfo.StaffId} is not allowed to alter dbappsetting with id {dbAppSettingId}", _( "You are not allowed to edit dbappsetting" ) );
			}
		}

		/// <summary>
		/// To be used within a transaction
		/// </summary>
		private DBAppSettingLight UpdateDBAppSettingHelper( UpdateDBAppSettingArgs args, DBAppSettingsRuntimeInfo runtimeInfo, bool skipPrivilegeCheck )
		{
			// A clone is based on an existing row, so ClonedFromId picks the source; for edits and
			// deletes, Id names the row itself. Either id must be positive, as the next check
			// requires.
			var dbAppSettingId = args.ToBeAdded ? args.ClonedFromId : args.Id;

			var dbAppSettingHandler = new DBAppSettingHandler();
			Condition.Requires( dbAppSettingId ).IsGreaterThan( 0 );
			Condition.Requires( args.Name ).IsNotNullOrEmpty();
			var dbAppSettingItem = dbAppSettingHandler.GetDBAppSettingItemFromId( dbAppSettingId );

			// Privileges are looked up by the stored row's name, not by args.Name; a null runtime
			// entry gives null privileges, which CanEditDBAppSetting treats as no edit right.
			var privileges = ((DBAppSettingsRuntimeInfo) DBAppSettingsInfo.DBAppSettingsRuntimeInfo[dbAppSettingItem.Name])?.Privileges;

			if ( !skipPrivilegeCheck )
				CheckPrivilegeRights( privileges, dbAppSettingItem.Id );

			// Records the requested value and target key, even for deletes; the collected values
			// are what UpdateDBAppSettings publishes on the bus.
			var desired = new DBAppSettingLight()
			{
				Name = dbAppSettingItem.Name,
				Value = args.Value,
				TargetKey = args.TargetKey,
			};

			// Cloning reuses the fetched source item: it overwrites the item's target key and
			// value and then inserts it as a new row, logging the source's old value as the
			// previous value.
			if ( args.ToBeAdded )
			{
				if ( string.IsNullOrWhiteSpace( args.TargetKey ) )
					throw new ArgumentException( "Cloned DBAppSettings must have a TargetKey" );
				var tgkTemp = args.TargetKey;
				// The reserved marker is refused as a target key before anything is written.
				if ( tgkTemp == "##TEMP_NULL##" )
					throw new UIApplicationException( _( "'{0}' is a reserved keyword and cannot be used as target key", "##TEMP_NULL##" ) );
				dbAppSettingItem.TargetKey = args.TargetKey;
				var ov1 = dbAppSettingItem.Value;
				dbAppSettingItem.Value = args.Value;
				dbAppSettingHandler.CreateDBAppSetting( dbAppSettingItem );
				DBAppSettingLogEntryHandler.CreateLogEntry( dbAppSettingItem, runtimeInfo, ov1, _( "Clone created" ), args.UserInputName );
			}
			else if ( args.ToBeDeleted )
			{
				// Clones always receive a target key above, so a row without one was not created
				// as a clone and cannot be deleted.
				if ( dbAppSettingItem.TargetKey is null )
					throw new ValidationException( _( $"Only copied DBAppSettings can be deleted" ) );

				// The row's log entries are removed before the row itself.
				DBAppSettingLogEntryHandler.DeleteLogEntries( dbAppSettingItem.Id );
				dbAppSettingHandler.DeleteDBAppSetting( dbAppSettingItem );

			}
			else
			{
				// The old value is captured first so that a log entry is written only when the
				// stored value actually changed. Validation runs after the update, on the
				// registered setting object, and any exception it throws propagates out of
				// UpdateDBAppSettings.
				var oldValue = dbAppSettingItem.Value;
				dbAppSettingHandler.UpdateDBAppSetting( dbAppSettingItem, args.Value );
				ValidateDBAppSetting( DBAppSettingsInfo.DBAppSettings[dbAppSettingItem.Name] );
				if ( oldValue != dbAppSettingItem.Value )
					DBAppSettingLogEntryHandler.CreateLogEntry( dbAppSettingItem, runtimeInfo, oldValue, args.Comment, args.UserInputName );
			}

			return desired;
		}

		/// <summary>
		/// Applies the batch in argument order; one flag skips both the editor-lock check and the
		/// per-setting privilege checks. If a later item fails, the earlier items stay written
		/// unless a surrounding transaction undoes them.
		/// </summary>
		public DBAppSettingsDTO UpdateDBAppSettings( MassUpdateDBAppSettingArgs args, bool skipLockAndPrivilegeCheck = false )
		{
			if ( !skipLockAndPrivilegeCheck && !DocumentEditorsHandler.VerifyDocumentKeyIsOwnedByUser( DBAppSettingsUtility.LockEditorKey, UserInfo ) )
				throw new DocumentLockTakenByAnotherUserException( _( "You have lost the lock to the window, most likely because someone else have taken it. You will lose any unsaved changes." ) );

			var desiredValues = new List<DBAppSettingLight>();
			foreach ( var updateArg in args.UpdateArgs )
			{
				DBAppSettingsRuntimeInfo runtimeInfo = null;
				if ( DBAppSettingsInfo.DBAppSettingsRuntimeInfo.ContainsKey( updateArg.Name ) )
					runtimeInfo = ( DBAppSettingsRuntimeInfo )DBAppSettingsInfo.DBAppSettingsRuntimeInfo[updateArg.Name];

				// A custom-type argument is first turned into a plain string, which replaces
				// updateArg.Value before the merge-key check and the save.
				var customDbAppSettingsArg = updateArg as UpdateCustomDBAppSettingArgs;
				if ( customDbAppSettingsArg != null ){
					updateArg.Value = CustomDBAppSettingsService.UpdateCustomDBAppSetting( customDbAppSettingsArg );
				}

				// Validate that merge keys are allowed
				var mergeKeyWrongUse = !updateArg.ToBeDeleted && (runtimeInfo!=null) && ( runtimeInfo.Flags.Contains( DBAppSettingFlagEnum.DoNotSupportMergeKeys.ToString() ) ) &&
					(DBAppSettingsUtility.FindMergeKeys( updateArg.Value, findAll: false ).Any());
				// Deletions and settings without runtime info are exempt; otherwise, a value
				// containing any merge key is rejected when the setting has the
				// DoNotSupportMergeKeys flag.
				if ( mergeKeyWrongUse )
					throw new ValidationException(_("The DBAppSetting {0} do not support merge keys", updateArg));
				
				// skipLockAndPrivilegeCheck is passed on as skipPrivilegeCheck, so the same flag
				// also controls the per-setting privilege check.
				var desiredValue = UpdateDBAppSettingHelper( updateArg, runtimeInfo, skipLockAndPrivilegeCheck );
				desiredValues.Add( desiredValue );
			}

			// For an unconfirmed batch, one change event is raised per argument after all rows are
			// written. Each confirmation request is collected under its argument and thrown
			// together as one exception, while any other exception propagates at once. A confirmed
			// batch raises no events here.
			if ( !args.Confirmed )
			{
				var exceptions = new Dictionary<UpdateDBAppSettingArgs, UserConfirmationException>();
				foreach ( var updatedDBAppSetting in args.UpdateArgs )
					try
					{
						PrivaVia.Utility.DomainEvents.Raise( new DBAppSettingChangedDomainEvent( updatedDBAppSetting.Name, updatedDBAppSetting.TargetKey ) );
					}
					catch ( UserConfirmationException confEx )
					{
						exceptions.Add( updatedDBAppSetting, confEx );
					}
				if ( exceptions.Any() )
				{
					throw new MassUserConfirmationException<UpdateDBAppSettingArgs>( _( "Update DBAppSetting" ), exceptions );
				}
			}

			// desiredValues has one entry per processed argument, so an empty batch publishes
			// nothing.
			if ( desiredValues.Count > 0 )
			{
				var syncBus = ObjectContainer.PrivaViaInstance.Resolve<IBus>().Advanced.SyncBus;
				syncBus.Publish( new DBAppSettingsUpdated( desiredValues ), null );
			}

			// The fresh listing repeats the general privilege check, even when
			// skipLockAndPrivilegeCheck is true.
			return GetDBAppSettings();
		}

		public DBAppSettingLogDTO GetDBAppSettingLog( GetDBAppSettingLogArgs args )
		{
			UserHasADBAppSettingPrivilegeCheck();
			// Finds the row by name and target key, then maps its log entries to DTOs in the order
			// GetLog returns them.
			var dbAppSettingItem = new DBAppSettingHandler().GetDBAppSettingItem( args.Name, args.TargetKey );
			var log = DBAppSettingLogEntryHandler.GetLog( dbAppSettingItem.Id );

			var logdto = log.Select( e => e.ToDTO() ).ToList();
			return new DBAppSettingLogDTO { DBAppSettingLog = logdto };
		}

		/// <summary>
		/// Ensures there is one info object per setting name, so the four loops below fill the same
		/// entry.
		/// </summary>
		private void CreateDatabaseInfoIfNotExists( Hashtable result, string dbAppSettingsName )
		{
			if ( !result.ContainsKey( dbAppSettingsName ) )
				result.Add( dbAppSettingsName, new DBAppSettingsDatabaseInfo() );
		}

		/// <summary>
		/// Merges descriptions, privileges, flags and groups into one Hashtable keyed by setting
		/// name. A name appears if it has at least one of them; a later description for the same
		/// name overwrites an earlier one, while privileges, flags and groups accumulate.
		/// </summary>
		public Hashtable GetDBAppSettingsDatabaseInfo()
		{
			var dbAppSettingHandler = new DBAppSettingHandler();
			var result = new Hashtable();
			var descriptions = dbAppSettingHandler.GetDBAppSettingDescriptions();
			var dbAppSettingPrivileges = dbAppSettingHandler.GetDBAppSettingPrivileges();
			var dbAppSettingFlags = dbAppSettingHandler.GetDBAppSettingFlags();
			var dbAppSettingGroups = dbAppSettingHandler.GetDBAppSettingGroups();

			foreach ( var description in descriptions )
			{
				CreateDatabaseInfoIfNotExists( result, description.DBAppSettingItemName );
				((DBAppSettingsDatabaseInfo)result[description.DBAppSettingItemName]).Description = description.Description;
			}
			foreach ( var privilege in dbAppSettingPrivileges )
			{
				CreateDatabaseInfoIfNotExists( result, privilege.DBAppSettingItemName );
				((DBAppSettingsDatabaseInfo)result[privilege.DBAppSettingItemName]).Privileges.Add( privilege.PrivilegeType );
			}
			foreach ( var flag in dbAppSettingFlags )
			{
				CreateDatabaseInfoIfNotExists( result, flag.DBAppSettingItemName );
				((DBAppSettingsDatabaseInfo)result[flag.DBAppSettingItemName]).Flags.Add( flag.Flag );
			}
			foreach ( var group in dbAppSettingGroups )
			{
				CreateDatabaseInfoIfNotExists( result, group.DBAppSettingItemName );
				((DBAppSettingsDatabaseInfo)result[group.DBAppSettingItemName]).Groups.Add( group.Group );
			}
			return result;
		}

		/// <summary>
		/// Checks if a DBAppSetting exists by name
		/// </summary>
		/// <param name="name">The name value for the DBAppSetting to find</param>
		/// <returns>true when found, false when not</returns>
		public bool DBAppSettingExists( string name )
		{
			var dbAppSettingHandler = new DBAppSettingHandler();
			return dbAppSettingHandler.DBAppSettingExists( name );
		}

		/// <summary>
		/// Compares the configured target key's stored value, trimmed and lower-cased, with "true",
		/// so " TRUE " gives true. A null value falls back to the runtime default, and a name
		/// without runtime info gives false.
		/// </summary>
		public bool IsDBAppSettingSetToTrue( string name )
		{
			var dbAppSettingHandler = new DBAppSettingHandler();
			var res = dbAppSettingHandler.GetDBAppSettingItem( name, DBAppSettingsAppSettings.TargetKey ).Value;
			if ( res is not null )
				return res.Trim().ToLower() == "true";

			/* Use default value if no value was found */
			if ( !DBAppSettingsInfo.DBAppSettingsRuntimeInfo.ContainsKey( name ) )
				return false;
			var runtimeInfo = ( DBAppSettingsRuntimeInfo )DBAppSettingsInfo.DBAppSettingsRuntimeInfo[name];
			return runtimeInfo.DefaultValue?.Trim().ToLower() == "true";
		}

	}
}
