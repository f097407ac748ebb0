/*
 * Adapts calculated task variables and extension field data into the merge model of named fields,
 * lists and records. MergeFieldDataIterator and MergeVariableIterator are the entry points: each
 * reads from a VarCalculationEnvironment and yields MergeField name/value pairs. When a value is
 * itself a list of rows, it is replaced by an IMergeList whose Rows wrap each source row in an
 * IMergeRecord through ValueTransformerListDecorator. Each record's field values go through a
 * ToListIfRequired step again, so nested tables become nested merge lists. Variables flagged
 * IsAnonymous are left out of the global fields and of MergeVariableRecord fields.
 */
namespace PrivaVia.Cabinet.Server.Server.Case
{
	/// <summary>
	/// Immutable name/value pair; Value may be a plain value or an IMergeList for nested rows. It
	/// overrides no equality, so two instances compare by reference.
	/// </summary>
	public class MergeField
	{
		public string Name { get; }
		public object Value { get; }
		public MergeField(string name, object value)
		{
			Name = name;
			Value = value;
		}
	}
	internal class MergeFieldDataIterator : IMergeFieldDataIterator
	{
		private global::PrivaVia.Cabinet.Server.Server.TaskManagement.VarCalculationEnvironment Environment { get; set; }
		public MergeFieldDataIterator(global::PrivaVia.Cabinet.Server.Server.TaskManagement.VarCalculationEnvironment environment)
		{
			Environment = environment;
		}
		public global::System.Collections.Generic.IEnumerable<global::PrivaVia.Cabinet.Server.Server.Case.MergeField> GetFields()
		{
			// Record fields come first, then one list field per extension list. Union compares
			// MergeField by reference, so every projected field is kept, including a record field
			// and a list that share a name. Top-level record field values are passed on as they
			// are, without the nested-row conversion that MergeFieldDataRecord applies.
			return global::System.Linq.Enumerable.Union<global::PrivaVia.Cabinet.Server.Server.Case.MergeField>(
				global::System.Linq.Enumerable.Select<global::PrivaVia.Product.F2.Common.Extensions.ExtensionField, global::PrivaVia.Cabinet.Server.Server.Case.MergeField>(
					Environment.FieldsDataDTO.Data.Record.GetFields(),
					(global::PrivaVia.Product.F2.Common.Extensions.ExtensionField f) => new global::PrivaVia.Cabinet.Server.Server.Case.MergeField(f.Name, f.Value)
				),
				global::System.Linq.Enumerable.Select<global::PrivaVia.Product.F2.Common.Extensions.ExtensionListDTO, global::PrivaVia.Cabinet.Server.Server.Case.MergeField>(
					Environment.FieldsDataDTO.Data.Lists,
					(global::PrivaVia.Product.F2.Common.Extensions.ExtensionListDTO l) => new global::PrivaVia.Cabinet.Server.Server.Case.MergeField(l.Name, new global::PrivaVia.Cabinet.Server.Server.Case.MergeFieldDataList(l.Rows))
				)
			);
		}
	}
	/// <summary>
	/// Exposes extension rows as merge records; each ExtensionRow is projected to a
	/// MergeFieldDataRecord through the decorator over the given list.
	/// </summary>
	public class MergeFieldDataList : IMergeList
	{
		public global::System.Collections.Generic.IReadOnlyList<IMergeRecord> Rows { get; protected set; }
		public MergeFieldDataList(global::System.Collections.Generic.List<global::PrivaVia.Product.F2.Common.Extensions.ExtensionRow> rows)
		{
			Rows = new global::PrivaVia.Collections.List.ValueTransformerListDecorator<global::PrivaVia.Product.F2.Common.Extensions.ExtensionRow, global::PrivaVia.Cabinet.Server.Server.Case.MergeFieldDataRecord>(rows, (global::PrivaVia.Product.F2.Common.Extensions.ExtensionRow r) => new global::PrivaVia.Cabinet.Server.Server.Case.MergeFieldDataRecord(r));
		}
	}
	public class MergeFieldDataRecord : IMergeRecord
	{
		public global::System.Collections.Generic.IReadOnlyCollection<global::PrivaVia.Cabinet.Server.Server.Case.MergeField> Fields { get; set; }
		public MergeFieldDataRecord(global::PrivaVia.Product.F2.Common.Extensions.ExtensionRow row)
		{
			Fields = new global::PrivaVia.Collections.List.ValueTransformerListDecorator<global::PrivaVia.Product.F2.Common.Extensions.ExtensionField, global::PrivaVia.Cabinet.Server.Server.Case.MergeField>(row.GetFields(), (global::PrivaVia.Product.F2.Common.Extensions.ExtensionField f) => new global::PrivaVia.Cabinet.Server.Server.Case.MergeField(f.Name, ToListIfRequired(f.Value)));
		}
		/// <summary>
		/// A field value that is a List&lt;ExtensionRow&gt; becomes a nested MergeFieldDataList, so
		/// sub-tables recurse to any depth; any other value, null included, is returned unchanged.
		/// </summary>
		private object ToListIfRequired(object value)
		{
			global::System.Collections.Generic.List<global::PrivaVia.Product.F2.Common.Extensions.ExtensionRow> rows = value as global::System.Collections.Generic.List<global::PrivaVia.Product.F2.Common.Extensions.ExtensionRow>;
			if (rows != null)
				return new global::PrivaVia.Cabinet.Server.Server.Case.MergeFieldDataList(rows);
			return value;
		}
	}
	/// <summary>
	/// Yields either the global variables as plain fields or, when FetchGlobalFields is false,
	/// every named scope as a list field; it never yields both.
	/// </summary>
	internal class MergeVariableIterator : IMergeFieldDataIterator
	{
		private bool FetchGlobalFields { get; set; }
		private global::PrivaVia.Cabinet.Server.Server.TaskManagement.VarCalculationEnvironment Environment { get; set; }
		public MergeVariableIterator(bool fetchGlobalFields, global::PrivaVia.Cabinet.Server.Server.TaskManagement.VarCalculationEnvironment environment)
		{
			FetchGlobalFields = fetchGlobalFields;
			Environment = environment;
		}
		public global::System.Collections.Generic.IEnumerable<global::PrivaVia.Cabinet.Server.Server.Case.MergeField> GetFields()
		{
			global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<global::PrivaVia.Product.F2.Common.Variants.IVarScopeInstance>> varValues = Environment.VarValues;
			if (FetchGlobalFields) {
				global::System.Collections.Generic.IReadOnlyDictionary<string, global::PrivaVia.Product.F2.Common.Variants.VarInstance> globalVars = null;
				global::System.Collections.Generic.List<global::PrivaVia.Product.F2.Common.Variants.IVarScopeInstance> globalScopes;
				// The global scope list sits under the empty-string key. A missing key, a null
				// list or an empty list all give no fields; SingleOrDefault throws
				// InvalidOperationException if that list holds more than one instance.
				if (varValues.TryGetValue("", out globalScopes)) {
					global::System.Collections.Generic.IReadOnlyDictionary<string, global::PrivaVia.Product.F2.Common.Variants.VarInstance> globalScope = globalScopes != null ? global::System.Linq.Enumerable.SingleOrDefault<global::PrivaVia.Product.F2.Common.Variants.IVarScopeInstance>(globalScopes) : null;
					globalVars = globalScope ?? new global::System.Collections.Generic.Dictionary<string, global::PrivaVia.Product.F2.Common.Variants.VarInstance>();
				} else
					globalVars = new global::System.Collections.Generic.Dictionary<string, global::PrivaVia.Product.F2.Common.Variants.VarInstance>();
				// Each non-anonymous global variable becomes a field named by its key, with list
				// values wrapped by ToListIfRequired.
				return global::System.Linq.Enumerable.Select<global::System.Collections.Generic.KeyValuePair<string, global::PrivaVia.Product.F2.Common.Variants.VarInstance>, global::PrivaVia.Cabinet.Server.Server.Case.MergeField>(global::System.Linq.Enumerable.Where<global::System.Collections.Generic.KeyValuePair<string, global::PrivaVia.Product.F2.Common.Variants.VarInstance>>(globalVars, (global::System.Collections.Generic.KeyValuePair<string, global::PrivaVia.Product.F2.Common.Variants.VarInstance> v) => !v.Value.Var.IsAnonymous), (global::System.Collections.Generic.KeyValuePair<string, global::PrivaVia.Product.F2.Common.Variants.VarInstance> f) => new global::PrivaVia.Cabinet.Server.Server.Case.MergeField(f.Key, ToListIfRequired(f.Value)));
			} else {
				// Named scopes are every entry with a non-empty key. Example: VarValues with keys
				// "" and "A", where A maps to three instances, yields one field A whose list has
				// three MergeVariableRecord rows; the "" entry is skipped.
				global::System.Collections.Generic.IEnumerable<global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.List<global::PrivaVia.Product.F2.Common.Variants.IVarScopeInstance>>> namedScopes = global::System.Linq.Enumerable.Where<global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.List<global::PrivaVia.Product.F2.Common.Variants.IVarScopeInstance>>>(varValues, (global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.List<global::PrivaVia.Product.F2.Common.Variants.IVarScopeInstance>> s) => !string.IsNullOrEmpty(s.Key));
				return global::System.Linq.Enumerable.Select<global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.List<global::PrivaVia.Product.F2.Common.Variants.IVarScopeInstance>>, global::PrivaVia.Cabinet.Server.Server.Case.MergeField>(namedScopes, (global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.List<global::PrivaVia.Product.F2.Common.Variants.IVarScopeInstance>> l) => new global::PrivaVia.Cabinet.Server.Server.Case.MergeField(l.Key, new global::PrivaVia.Cabinet.Server.Server.Case.MergeVariableList(l.Value)));
			}
		}
		/// <summary>
		/// A List&lt;object&gt; becomes a CalculatedMergeVariableList whose row constructor throws
		/// ArgumentException for any element that is not a Dictionary&lt;string, object&gt;. A
		/// List&lt;Dictionary&lt;string, object&gt;&gt; becomes the same list type, and any other
		/// value is returned raw.
		/// </summary>
		private object ToListIfRequired(global::PrivaVia.Product.F2.Common.Variants.VarInstance var)
		{
			global::System.Collections.Generic.List<object> objectList = var.Value as global::System.Collections.Generic.List<object>;
			if (objectList != null)
				return new global::PrivaVia.Cabinet.Server.Server.Case.CalculatedMergeVariableList(objectList);
			global::System.Collections.Generic.List<global::System.Collections.Generic.Dictionary<string, object>> dictionaryList = var.Value as global::System.Collections.Generic.List<global::System.Collections.Generic.Dictionary<string, object>>;
			if (dictionaryList != null)
				return new global::PrivaVia.Cabinet.Server.Server.Case.CalculatedMergeVariableList(dictionaryList);
			return var.Value;
		}
	}
	/// <summary>
	/// One row per scope instance of a named scope; each instance becomes a MergeVariableRecord.
	/// </summary>
	public class MergeVariableList : IMergeList
	{
		public global::System.Collections.Generic.IReadOnlyList<IMergeRecord> Rows { get; protected set; }
		public MergeVariableList(global::System.Collections.Generic.List<global::PrivaVia.Product.F2.Common.Variants.IVarScopeInstance> rows)
		{
			Rows = new global::PrivaVia.Collections.List.ValueTransformerListDecorator<global::PrivaVia.Product.F2.Common.Variants.IVarScopeInstance, global::PrivaVia.Cabinet.Server.Server.Case.MergeVariableRecord>(rows, (global::PrivaVia.Product.F2.Common.Variants.IVarScopeInstance r) => new global::PrivaVia.Cabinet.Server.Server.Case.MergeVariableRecord(r));
		}
	}
	public class MergeVariableRecord : IMergeRecord
	{
		public global::System.Collections.Generic.IReadOnlyCollection<global::PrivaVia.Cabinet.Server.Server.Case.MergeField> Fields { get; set; }
		public MergeVariableRecord(global::PrivaVia.Product.F2.Common.Variants.IVarScopeInstance row)
		{
			// The non-anonymous pairs are copied into a read-only list when the record is built,
			// so variables added to or removed from the scope instance afterwards are not seen.
			Fields = new global::PrivaVia.Collections.List.ValueTransformerListDecorator<global::System.Collections.Generic.KeyValuePair<string, global::PrivaVia.Product.F2.Common.Variants.VarInstance>, global::PrivaVia.Cabinet.Server.Server.Case.MergeField>(global::System.Linq.Enumerable.ToList<global::System.Collections.Generic.KeyValuePair<string, global::PrivaVia.Product.F2.Common.Variants.VarInstance>>(global::System.Linq.Enumerable.Where<global::System.Collections.Generic.KeyValuePair<string, global::PrivaVia.Product.F2.Common.Variants.VarInstance>>(row, (global::System.Collections.Generic.KeyValuePair<string, global::PrivaVia.Product.F2.Common.Variants.VarInstance> v) => !v.Value.Var.IsAnonymous)).AsReadOnly(), (global::System.Collections.Generic.KeyValuePair<string, global::PrivaVia.Product.F2.Common.Variants.VarInstance> v) => new global::PrivaVia.Cabinet.Server.Server.Case.MergeField(v.Key, ToListIfRequired(v.Value)));
		}
		/// <summary>
		/// Receives the VarInstance of each pair. A List&lt;Dictionary&lt;string, object&gt;&gt;
		/// value becomes a CalculatedMergeVariableList, any other VarInstance is unwrapped to its
		/// Value, and a null instance comes back as null. A List&lt;object&gt; value is returned as
		/// is here, unlike in MergeVariableIterator's conversion.
		/// </summary>
		private object ToListIfRequired(object value)
		{
			global::PrivaVia.Product.F2.Common.Variants.VarInstance varInstance = value as global::PrivaVia.Product.F2.Common.Variants.VarInstance;
			global::System.Collections.Generic.List<global::System.Collections.Generic.Dictionary<string, object>> dictionaryList = null;
			bool isDictionaryList;
			if (varInstance != null) {
				dictionaryList = varInstance.Value as global::System.Collections.Generic.List<global::System.Collections.Generic.Dictionary<string, object>>;
				isDictionaryList = dictionaryList != null;
			} else
				isDictionaryList = false;
			if (isDictionaryList)
				return new global::PrivaVia.Cabinet.Server.Server.Case.CalculatedMergeVariableList(dictionaryList);
			global::PrivaVia.Product.F2.Common.Variants.VarInstance otherVarInstance = value as global::PrivaVia.Product.F2.Common.Variants.VarInstance;
			if (otherVarInstance != null)
				return otherVarInstance.Value;
			return value;
		}
	}
	/// <summary>
	/// Rows for calculated list values; both constructors route every element to a
	/// CalculatedMergeVariableRecord.
	/// </summary>
	public class CalculatedMergeVariableList : IMergeList
	{
		public global::System.Collections.Generic.IReadOnlyList<IMergeRecord> Rows { get; protected set; }
		/// <summary>
		/// Elements are typed object here, so the record's object constructor checks each one.
		/// </summary>
		public CalculatedMergeVariableList(global::System.Collections.Generic.List<object> rows)
		{
			Rows = new global::PrivaVia.Collections.List.ValueTransformerListDecorator<object, IMergeRecord>(rows, (object r) => new global::PrivaVia.Cabinet.Server.Server.Case.CalculatedMergeVariableRecord(r));
		}
		public CalculatedMergeVariableList(global::System.Collections.Generic.List<global::System.Collections.Generic.Dictionary<string, object>> rows)
		{
			Rows = new global::PrivaVia.Collections.List.ValueTransformerListDecorator<global::System.Collections.Generic.Dictionary<string, object>, IMergeRecord>(rows, (global::System.Collections.Generic.Dictionary<string, object> r) => new global::PrivaVia.Cabinet.Server.Server.Case.CalculatedMergeVariableRecord(r));
		}
	}
	public class CalculatedMergeVariableRecord : IMergeRecord
	{
		public global::System.Collections.Generic.IReadOnlyCollection<global::PrivaVia.Cabinet.Server.Server.Case.MergeField> Fields { get; set; }
		/// <summary>
		/// Only a Dictionary&lt;string, object&gt; row is accepted; anything else, null included,
		/// throws ArgumentException naming the row's type, which is empty for null.
		/// </summary>
		public CalculatedMergeVariableRecord(object row)
		{
			global::System.Collections.Generic.Dictionary<string, object> dictionary = row as global::System.Collections.Generic.Dictionary<string, object>;
			if (dictionary != null) {
				// Fields follow the dictionary's enumeration order, copied into a list at
				// construction.
				Fields = new global::PrivaVia.Collections.List.ValueTransformerListDecorator<global::System.Collections.Generic.KeyValuePair<string, object>, global::PrivaVia.Cabinet.Server.Server.Case.MergeField>(global::System.Linq.Enumerable.ToList<global::System.Collections.Generic.KeyValuePair<string, object>>(dictionary).AsReadOnly(), (global::System.Collections.Generic.KeyValuePair<string, object> v) => new global::PrivaVia.Cabinet.Server.Server.Case.MergeField(v.Key, ToListIfRequired(v.Value)));
			} else
				throw new global::System.ArgumentException($"Could not convert row of type '{row?.GetType()}' to internal list of fields for merging. Expected dictionary of <string,object>.");
		}
		public CalculatedMergeVariableRecord(global::System.Collections.Generic.Dictionary<string, object> row)
		{
			Fields = new global::PrivaVia.Collections.List.ValueTransformerListDecorator<global::System.Collections.Generic.KeyValuePair<string, object>, global::PrivaVia.Cabinet.Server.Server.Case.MergeField>(global::System.Linq.Enumerable.ToList<global::System.Collections.Generic.KeyValuePair<string, object>>(row).AsReadOnly(), (global::System.Collections.Generic.KeyValuePair<string, object> v) => new global::PrivaVia.Cabinet.Server.Server.Case.MergeField(v.Key, ToListIfRequired(v.Value)));
		}
		/// <summary>
		/// Nested List&lt;Dictionary&lt;string, object&gt;&gt; values recurse into another
		/// CalculatedMergeVariableList; other values, including a List&lt;object&gt;, pass through
		/// unchanged.
		/// </summary>
		private object ToListIfRequired(object value)
		{
			global::System.Collections.Generic.List<global::System.Collections.Generic.Dictionary<string, object>> dictionaryList = value as global::System.Collections.Generic.List<global::System.Collections.Generic.Dictionary<string, object>>;
			if (dictionaryList != null)
				return new global::PrivaVia.Cabinet.Server.Server.Case.CalculatedMergeVariableList(dictionaryList);
			return value;
		}
	}
}
