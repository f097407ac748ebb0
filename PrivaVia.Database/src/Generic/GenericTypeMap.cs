using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PrivaVia.Database.Generic
{
	/// <summary>
	/// How a class maps onto its tables: one table per class in the inheritance chain that carries
	/// a named [Relation], from the base to the class itself. A derived table holds its own columns
	/// and a key column (BaseTypeRelationColumn) that equals the base row's key.
	/// </summary>
	internal class GenericTypeMap
	{
		private static readonly ConcurrentDictionary<Type, GenericTypeMap> maps = new ConcurrentDictionary<Type, GenericTypeMap>();

		internal class TableMap
		{
			public string Table;
			public string KeyColumn;
			public List<PropertyMap> Properties = new List<PropertyMap>();
		}

		internal class PropertyMap
		{
			public PropertyInfo Property;
			public MappingAttribute Mapping;
			public TableMap Table;
			public string Name { get { return Property.Name; } }
			public string Column { get { return Mapping.ColumnName ?? Property.Name; } }
			public Field Field { get { return Mapping.Field; } }
			public bool IsScalar { get { return GenericTypeMap.IsScalar(Property.PropertyType); } }
		}

		/// <summary>Base table first.</summary>
		public List<TableMap> Tables = new List<TableMap>();
		public PropertyMap PrimaryKey;
		public Type Type;

		public TableMap MainTable { get { return Tables[Tables.Count - 1]; } }
		public TableMap BaseTable { get { return Tables[0]; } }
		public IEnumerable<PropertyMap> Properties { get { return Tables.SelectMany(t => t.Properties); } }

		public static GenericTypeMap Get(Type type)
		{
			return maps.GetOrAdd(type, t => new GenericTypeMap(t));
		}

		private GenericTypeMap(Type type)
		{
			Type = type;
			var chain = new List<Type>();
			for (var t = type; t != null && t != typeof(object); t = t.BaseType)
				chain.Insert(0, t);

			var owner = new Dictionary<Type, TableMap>();
			foreach (var t in chain)
			{
				var relation = (RelationAttribute)t.GetCustomAttributes(typeof(RelationAttribute), false).FirstOrDefault();
				if (relation != null && relation.RelationName != null)
					Tables.Add(new TableMap { Table = relation.RelationName, KeyColumn = Tables.Count > 0 ? relation.BaseTypeRelationColumn : null });
				owner[t] = Tables.LastOrDefault();
			}
			// A class without a named Relation is stored in the table of its own name.
			if (Tables.Count == 0)
				Tables.Add(new TableMap { Table = type.Name });

			foreach (var t in chain)
			{
				foreach (var pi in t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
				{
					// Only properties that can be both read and set map onto a column, and an abstract
					// get-only one (NodeBase.NodeType), whose override gives the value written on insert.
					if (pi.GetIndexParameters().Length > 0 || pi.GetGetMethod(true) == null || (pi.GetSetMethod(true) == null && !pi.GetGetMethod(true).IsAbstract))
						continue;
					// An override maps where the property was first declared, with the mapping of
					// the most derived declaration.
					var definition = pi.GetGetMethod(true).GetBaseDefinition();
					if (definition.DeclaringType != t)
						continue;
					var most = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
						.FirstOrDefault(x => x.Name == pi.Name && x.GetGetMethod(true) != null && x.GetGetMethod(true).GetBaseDefinition() == definition) ?? pi;
					var mapping = (MappingAttribute)Attribute.GetCustomAttribute(most, typeof(MappingAttribute), true) ?? new MappingAttribute();
					if (mapping.Field == Field.Ignored)
						continue;
					var table = owner[t] ?? BaseTable;
					var map = new PropertyMap { Property = pi, Mapping = mapping, Table = table };
					table.Properties.Add(map);
					if (mapping.Field == Field.PrimaryKey && PrimaryKey == null)
						PrimaryKey = map;
				}
			}
			BaseTable.KeyColumn = PrimaryKey != null ? PrimaryKey.Column : null;
		}

		/// <summary>The column expression of a property on the table that holds it.</summary>
		public static string ColumnSql(PropertyMap p)
		{
			return "[" + p.Table.Table + "].[" + p.Column + "]";
		}

		/// <summary>The key column of the base table, the one that identifies an object.</summary>
		public string KeySql
		{
			get
			{
				if (PrimaryKey == null)
					throw new InvalidOperationException("The type " + Type.FullName + " has no primary key mapping.");
				return ColumnSql(PrimaryKey);
			}
		}

		/// <summary>The tables of the chain, the class's own first, joined on their key columns.</summary>
		public string FromSql(bool useLock)
		{
			string hint = useLock ? " WITH (UPDLOCK, ROWLOCK)" : "";
			var sql = "FROM [" + MainTable.Table + "]" + hint;
			for (int i = Tables.Count - 2; i >= 0; i--)
				sql += "\nINNER JOIN [" + Tables[i].Table + "]" + hint + " ON [" + Tables[i].Table + "].[" + Tables[i].KeyColumn + "] = [" + Tables[i + 1].Table + "].[" + Tables[i + 1].KeyColumn + "]";
			return sql;
		}

		public static bool IsScalar(Type type)
		{
			var t = Nullable.GetUnderlyingType(type) ?? type;
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(DateTimeOffset)
				|| t == typeof(TimeSpan) || t == typeof(Guid) || t == typeof(byte[]) || t == typeof(AnsiString);
		}
	}
}
