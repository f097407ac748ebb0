/*
 * Declares the generic persistence contracts for an entity type T that must have a parameterless
 * constructor. A factory builds a handler for T. The handler groups create, read, update, upsert
 * and delete operations with SQL generators that return command text and hand parameters back
 * through an out name-to-value dictionary. Reads come in many overloads: from a where clause with
 * parameters, from raw SQL, from an id list, from a DataRowCollection, or into an existing T.
 */
using System;
using System.Collections.Generic;
using System.Data;
using PrivaVia.Database.Generic.LoggingProvider;

namespace PrivaVia.Database.Generic
{
	public interface IGenericHandlerFactory
	{
		/// <summary>
		/// All three collaborators default to null, so a caller passes only those it has; the new()
		/// constraint matches the one on IGenericHandler&lt;T&gt;.
		/// </summary>
		IGenericHandler<T> Create<T>(INotificationReceiver receiver = null, LoggingProviderBase logProvider = null, DBHandler dbHandler = null) where T : new();
	}

	public interface IGenericHandler<T> where T : new()
	{
		bool ReadOriginalWhenUpdating { get; set; }

		object Create(T obj);
		/// <summary>
		/// These two overloads pass where-clause parameters either by name in a dictionary or
		/// positionally, and both return an int rather than void.
		/// </summary>
		int Delete(string whereClause, Dictionary<string, object> parameters);
		int Delete(string whereClause, params object[] parameters);
		void Delete(T obj);
		void DeleteById<U>(U id, int? version = null, bool doThrowMissingResource = true);
		int ExistsWhere(string whereClause, Dictionary<string, object> parameters, bool useLock = false, string preSelect = null);
		string GenerateFromListSql(object id, Type type, bool useLock, string join, out Dictionary<string, object> cmdParams);
		string GenerateReadSql(object id, Type type, string whereClause, int maxResults, string orderBy, out Dictionary<string, object> cmdParams, bool useLock, string join, bool doNotIncludeStandardSelectList = false, bool includeDerivedValues = true);
		/// <summary>
		/// Besides cmdParams, this overload hands back preSelectForOuterSelect through an out
		/// parameter. isInnerSelect, extraJoin and queryHint default to false or null.
		/// </summary>
		string GenerateReadSql(object id, Type type, string extraSelectList, string whereClause, int maxResults, string orderBy, out Dictionary<string, object> cmdParams, bool useLock, string join, out string preSelectForOuterSelect, string preSelect = null, bool isInnerSelect = false, bool doNotIncludeStandardSelectList = false, string extraJoin = null, string queryHint = null, bool includeDerivedValues = true);
		string GenerateSearchSql(object id, Type type, string extraSelectList, string whereClause, int maxResults, string orderBy, out Dictionary<string, object> cmdParams, string queryTableSQL, string resultJoin, bool isInnerSelect, out string preSelectForOuterSelect, string preSelect = null, bool generateSearchListOnly = false, bool doNotIncludeStandardSelectList = false);
		string GenerateWhereSql(object id, Type type, string whereClause, out Dictionary<string, object> cmdParams);
		/// <summary>
		/// Get and GetNullable have identical signatures, so a caller chooses between them only by
		/// name.
		/// </summary>
		T Get<U>(U id, bool useLock, int? version = null);
		T GetNullable<U>(U id, bool useLock, int? version = null);
		List<T> Read(DataRowCollection rows);
		List<T> Read(string whereClause, Dictionary<string, object> parameters);
		List<T> Read(string whereClause, Dictionary<string, object> parameters, int maxResults);
		List<T> Read(string whereClause, Dictionary<string, object> parameters, int maxResults, string orderBy, string extraSelectList = null, string preSelect = null, bool useLock = false);
		/// <summary>
		/// Differs from the previous overload only in taking parameters as a plain object instead
		/// of a dictionary.
		/// </summary>
		List<T> Read(string whereClause, object parameters, int maxResults, string orderBy, string extraSelectList = null, string preSelect = null, bool useLock = false);
		List<T> Read(string whereClause, params object[] parameters);
		/// <summary>
		/// These overloads take an existing T rather than a where clause, and the second also takes
		/// an id of any type U.
		/// </summary>
		T Read(T obj, bool useLock, bool includeDerivedValues = true);
		T Read<U>(T obj, U id, bool useLock, bool includeDerivedValues = true);
		List<T> ReadAll(string orderBy = null);
		DataRowCollection ReadDataRows(string whereClause, Dictionary<string, object> parameters, int maxResults, string orderBy, string extraSelectList = null, string preSelect = null, bool useLock = false, bool doNotIncludeStandardSelectList = false);
		/// <summary>
		/// idList is typed as long, so ids of other types must be converted before this call.
		/// </summary>
		List<T> ReadFromIds(List<long> idList, string idColumnName, int defaultTopValue, string orderBy = null, string extraWhere = null);
		List<T> ReadFromRawSql(string sql, Dictionary<string, object> parameterDictionary);
		List<T> ReadFromRawSql(string sql, object parameters, int timeout = 0);
		T ReadSingle(bool useLock, string whereClause, params object[] parameters);
		T ReadSingleNullable(bool useLock, string whereClause, params object[] parameters);
		T ReadSingleNullable(string whereClause, params object[] parameters);
		DataTable ReadTable(string whereClause, Dictionary<string, object> parameters, int maxResults, string orderBy, string extraSelectList = null, string preSelect = null, bool useLock = false, bool doNotIncludeStandardSelectList = false, string extraJoin = null, string queryHint = null);
		bool Update(T obj);
		/// <summary>
		/// The caller supplies a creator function and an updater action for T; version is optional
		/// and defaults to null.
		/// </summary>
		T Upsert(object id, Func<T> creator, Action<T> updater, int? version = null);
	}
}
