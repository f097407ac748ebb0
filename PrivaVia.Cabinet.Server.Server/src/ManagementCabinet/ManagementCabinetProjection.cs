/*
 * Builds management cabinets from their parsed definitions by querying database views, and lists
 * the cabinets the user may choose from. ManagementCabinetService.GetCabinet checks the license,
 * picks the requested cabinet variant, fills in default filters and classifications, and turns the
 * search arguments into a parameterized where clause. ManagementCabinetHandler then runs one query
 * per shelf and wraps the rows into DTOs. Week layout settings from ManagementCabinetAppSettings
 * are applied last, in CabinetDTO.MkCabinet.
 */
using System;
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using PrivaVia.Logging;
using System.Data.SqlClient;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common;
using System.Globalization;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.ManagementCabinet.ManagementCabinetParsing;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.ManagementCabinet.Services;
using CuttingEdge.Conditions;
using PrivaVia.Product.F2.Common.ManagementCabinet.DTOs;

namespace PrivaVia.Cabinet.Server.Server.ManagementCabinet
{
	/// <summary>
	/// FirstDayOfWeek and CalendarWeekRule take their defaults from the server's current culture
	/// when this class is first used. Both are read in ManagementCabinetService.GetCabinet.
	/// </summary>
	public static class ManagementCabinetAppSettings
	{
		/// <summary>
		/// If no view is defined for a management cabinet, use this view.
		/// </summary>
		public static readonly AppSetting<string> DefaultManagementCabinetViewName = new AppSetting<string>("ManagementCabinet.DefaultViewName", "DefaultManagementCabinet");

		/// <summary>
		/// Defines the first day of the week in the organization (uses CultureInfo.CurrentInfo.FirstDayOfWeek)
		/// </summary>
		public static readonly DBAppSetting<DayOfWeek> FirstDayOfWeek = new DBAppSetting<DayOfWeek>(
			"FirstDayOfWeek",
			DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek,
			"Defines the first day of the week",
			34,
			DBAppSettingGroupEnum.ManagementCabinet);

		/// <summary>
		/// Defines the week rule that the organization follows (uses CultureInfo.CurrentInfo.CalendarWeekRule)
		/// </summary>
		public static readonly DBAppSetting<CalendarWeekRule> CalendarWeekRule = new DBAppSetting<CalendarWeekRule>(
			"CalendarWeekRule",
			DateTimeFormatInfo.CurrentInfo.CalendarWeekRule,
			"Defines the week rule that the organization follows (First day, Four day, Full week)",
			34,
			DBAppSettingGroupEnum.ManagementCabinet);
	}

	public class ManagementCabinetHandler
	{
		#region Public methods

		/// <summary>
		/// Runs one select per shelf of cabinetDef and collects each returned row as an element of
		/// that shelf. The per-shelf where clause joins three parts: the cabinet's own condition,
		/// the shelf condition, and the where text built from the user's filters.
		/// </summary>
		public CabinetDTO GetCabinet(CabinetDefinition cabinetDef, ManagementCabinetService.WhereClauseWithParameters extraWhere,
			CabinetCollectionDefinition cabinets)
		{
			// The cabinet's view wins; a blank name falls back to the configured default,
			// "DefaultManagementCabinet" unless overridden.
			string viewName = string.IsNullOrWhiteSpace(cabinetDef.DatabaseViewName) ? ManagementCabinetAppSettings.DefaultManagementCabinetViewName.Value : cabinetDef.DatabaseViewName;
			string periodSelector = cabinetDef.PeriodSelector;

			// The leading " and (" lets this fragment follow "where 1=1" directly, and the
			// parentheses keep an OR inside the condition from escaping.
			string condition = string.IsNullOrWhiteSpace(cabinetDef.Condition) ? "" : " and (" + cabinetDef.Condition + ")";
			string whereClause = (extraWhere!=null && !string.IsNullOrWhiteSpace(extraWhere.Where)) ? extraWhere.Where : "";

			List<ShelfDTO> shelfList = new List<ShelfDTO>();

			foreach (ShelfDefinition shelfDef in cabinetDef.Shelves)
			{
				List<ElementDTO> elementList = new List<ElementDTO>();

				// A shelf may read from its own view; otherwise it uses the cabinet-level view
				// chosen above.
				string dbView = string.IsNullOrWhiteSpace(shelfDef.DatabaseViewName) ? viewName : shelfDef.DatabaseViewName;

				ConditionDefinition keyCondition = null;

				if (shelfDef.ConditionKey != null)
				{
					// A shelf's ConditionKey is first looked up in the collection's own Conditions
					// list, and only if it is not found there is the parser asked for a shared
					// condition with that key.
					keyCondition = cabinets.Conditions?.FirstOrDefault(c => c.Key == shelfDef.ConditionKey);
					if (keyCondition == null)
						keyCondition = new ManagementCabinetParser().GetConditionFromKey(shelfDef.ConditionKey);
				}

				string shelfCondition = "";

				// A keyed condition with text takes priority over the shelf's inline Condition, so
				// a shelf never applies both.
				if (keyCondition != null && !string.IsNullOrWhiteSpace(keyCondition.Condition))
					shelfCondition = " and (" + keyCondition.Condition + ")";
				else
					shelfCondition = string.IsNullOrWhiteSpace(shelfDef.Condition) ? "" : " and (" + shelfDef.Condition + ")";

				// The first column must be DossierNodeId, the second is the period column named by
				// periodSelector, and the third is Classification. For example, periodSelector
				// "Deadline" and view "V" give "select DossierNodeId,Deadline,Classification from
				// V where 1=1 ...". OPTION (RECOMPILE) is a SQL Server hint that makes the server
				// build a new plan on every run, since the conditions and parameters change per
				// call.
				string sql = string.Format("select DossierNodeId,{0},Classification from {1} where 1=1 {2} OPTION (RECOMPILE)",
					periodSelector, dbView, condition + shelfCondition + whereClause);
						
				DBHandler dbHandler = new DBHandler();
				DataSet data = dbHandler.SqlQuery(sql, extraWhere.Parameters);
				DataTable dt = data.Tables[0];

				foreach (DataRow row in dt.Rows)
				{
					// A single row without a DossierNodeId aborts the whole cabinet, not just this
					// shelf.
					if (row["DossierNodeId"] == DBNull.Value)
						throw new InvalidOperationException($"The management cabinet '{cabinets.Title}' returned elements without DossierNodeId associated, please check the source '{cabinetDef.DatabaseViewName}' of the management cabinet");

					// The direct casts require DossierNodeId to come back as bigint, the period
					// column as a date/time type, and Classification as a non-null string.
					long dnid = (long)row["DossierNodeId"];
					DateTime? periodMarker = (row[periodSelector] == DBNull.Value ? null : (DateTime?)row[periodSelector]);
					string colorGroup = (string)row["Classification"];
				
					elementList.Add(new ElementDTO { ElementId = dnid, PeriodMarker = periodMarker, ColorGroup = colorGroup });
				}

				shelfList.Add(shelfDef.ToDTO(elementList));
			}

			var result = cabinetDef.ToDTO(shelfList, cabinets);
			return result;
		}

		#endregion
	}

	public class ManagementCabinetService : IManagementCabinetService
	{
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(ManagementCabinetService));
		private ManagementCabinetParser CabinetParser;
		private ManagementCabinetHandler CabinetHandler;

		/// <summary>
		/// A shorthand to FileLocalizer.Default.Localize
		/// </summary>
		private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

		public ICurrentUserService CurrentUserService { get { return ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>(); } }
		private ICurrentUserInformation CurrentUserInformation { get { return CurrentUserService.Context; } }
		private EsdhUserInfo CurrentUserInfo { get { return CurrentUserInformation.CurrentUserInfo; } }

		#region Ctor

		public ManagementCabinetService()
		{
			CabinetParser = new ManagementCabinetParser();
			CabinetHandler = new ManagementCabinetHandler();
		}

		#endregion

		#region IManagementCabinetService Members

		/// <summary>
		/// Looks up the collection by CabinetId and uses Main when no alternative is asked for.
		/// When CabinetAlternative is given but matches no alternative, it silently falls back to
		/// Main as well.
		/// </summary>
		public CabinetDTO GetCabinet(GetCabinetArgs args)
		{
			Condition.Requires(args, "args").IsNotNull();
			Condition.Requires(args.CabinetId, "CabinetId").IsNotNull();

			VerifyLicense();

			CabinetCollectionDefinition collDef = CabinetParser.GetElement(args.CabinetId);
			CabinetDefinition cabDef = null;

			if (string.IsNullOrWhiteSpace(args.CabinetAlternative))
				cabDef = collDef.Main;
			else
				cabDef = collDef.Alternatives.FirstOrDefault(c => c.CabinetAlternative == args.CabinetAlternative);

			if (cabDef == null)
				cabDef = collDef.Main;

			// Normalizes missing search arguments to an empty dictionary, so the later
			// GetDictionary call always has something to read.
			if (args.CabinetSearchArgs == null || args.CabinetSearchArgs.List == null) args.CabinetSearchArgs = new XmlSerializableDictionaryWrapper<string>(new Dictionary<string, string>());

			// Cabinets without their own filters get the parser's global default filters, or an
			// empty list. The list is assigned onto cabDef itself, and MkWhereClauseFromSearchArgs
			// needs it to match search keys.
			if (cabDef.Filters == null || !cabDef.Filters.Any())
			{
				var globalFilterDef = CabinetParser.GetDefaultFilters();
				cabDef.Filters = globalFilterDef?.Filters ?? new List<FilterDef>();
			}

			if (cabDef.Classifications == null || !cabDef.Classifications.Any())
			{
				var globalClassificationsDef = CabinetParser.GetDefaultClassifications();
				cabDef.Classifications = globalClassificationsDef?.Classifications ?? new List<Product.F2.Common.ManagementCabinet.DTOs.ClassificationDef>();
			}

			CabinetDTO cabDto = CabinetHandler.GetCabinet(cabDef, MkWhereClauseFromSearchArgs(args.CabinetSearchArgs.GetDictionary(), cabDef.Filters), collDef);

			// Shapes the elements into periods using the organization's week settings, starting
			// from args.StartDate.
			cabDto.MkCabinet(args.ExcludeElements, ManagementCabinetAppSettings.FirstDayOfWeek.Value, ManagementCabinetAppSettings.CalendarWeekRule.Value, args.StartDate);
			return cabDto;
		}

		/// <summary>
		/// Without a full or demo license this returns an empty selection instead of throwing. With
		/// a license, the result-export folder gets a localized name, and each collection becomes
		/// an item that has a default layout and a refresh interval.
		/// </summary>
		public CabinetSelectionDTO GetCabinetSelection()
		{
			if (VerifyLicense(false))
			{
				var folderHandler = new FolderHandler();
				Folder ExportFolder = folderHandler.GetFolderByType(Product.F2.Common.Folder.FolderTypes.ManagementCabinetResult);
				if (ExportFolder != null)
				{
					ExportFolder.Name = _("Management cabinet results");
					if (Caching.CacheAppSettings.AutoRefreshPersonalFolders.Value)
						folderHandler.SetRefreshIntervals(ExportFolder);
				}

				List<CabinetCollectionDefinition> cabinetColl = CabinetParser.GetCollection().Items.ToList();

				return new CabinetSelectionDTO
				{
					Items = cabinetColl.Select(c => new CabinetSelectionItemDTO
					{
						CabinetId = c.Key,
						DisplayString = c.Title,
						Description = c.Description,
						Group = c.Group,
						SearchCriteriaLayoutFile = string.IsNullOrWhiteSpace(c.SearchCriteriaLayoutFile) ? "DefaultManCabSC" : c.SearchCriteriaLayoutFile,
						RefreshIntervalWhenActive = Caching.CacheAppSettings.ManagementCabinetAutoUpdateInterval.Value ?? Caching.CacheAppSettings.DefaultAutoUpdateInterval.Value
					}).ToList(),
					ExportFolder = ExportFolder
				};
			}
			return new CabinetSelectionDTO();
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Gets if the user has access to demo license or if the user won't be checked.
		/// </summary>
		private bool VerifyDemoLicense(bool throwException = true)
		{
			bool hasLicense = new License.LicenseService().LicenseInformation.ManagementCabinetsDemoLicensed;

			if (throwException && !hasLicense)
			{
				throw new ErrorHandling.AccessDeniedException(_("No license to management cabinets demo."));
			}

			return hasLicense;
		}

		/// <summary>
		/// Gets if the user has a license of full version and if the user won't be checked for only demo license.
		/// </summary>
		private bool VerifyLicense(bool throwException = true)
		{
			bool hasLicense = new License.LicenseService().LicenseInformation.ManagementCabinetsLicensed;
			bool hasDemoLicense = new License.LicenseService().LicenseInformation.ManagementCabinetsDemoLicensed;

			if (throwException && !hasLicense && !hasDemoLicense)
			{
				throw new ErrorHandling.AccessDeniedException(_("No license to management cabinets."));
			}

			return hasLicense || hasDemoLicense;
		}

		/// <summary>
		/// Carries the filter SQL text together with its positional parameter values, which
		/// FilterDef.ToSQL fills in and DBHandler.SqlQuery receives. Parameters returns a new array
		/// on each read.
		/// </summary>
		public class WhereClauseWithParameters
		{
			private List<object> parameters = new List<object>();
			public int Count { get { return parameters.Count; } }
			public string Where { get; set; }
			public object[] Parameters { get { return parameters.ToArray(); } }
			public void AddParameter(object param)
			{
				parameters.Add(param);
			}
		}

		/// <summary>
		/// Each search argument is matched by key to the first filter with that Key. Its XML value
		/// is then deserialized using the filter's KeyPart and appended to the shared result.
		/// Arguments with no matching filter are ignored, and empty input yields a result whose
		/// Where is null.
		/// </summary>
		private WhereClauseWithParameters MkWhereClauseFromSearchArgs(Dictionary<string, string> searchArgs, List<FilterDef> filters)
		{
			WhereClauseWithParameters result = new WhereClauseWithParameters();

			if (searchArgs == null || searchArgs.Count == 0)
				return result;

			foreach (var item in searchArgs)
			{
				// get correct filter
				FilterDef filterDef = filters.FirstOrDefault(f => f.Key == item.Key);
				if (filterDef != null)
				{
					filterDef.ToSQL(XmlDataSerializer.FromXml(item.Value, filterDef.KeyPart), result);
				}
			}
			return result;
		}
		#endregion

	}
}
