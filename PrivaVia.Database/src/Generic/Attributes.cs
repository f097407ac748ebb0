/*
 * Declares two attributes that hold mapping settings for entity types. One goes on a property and
 * holds its field kind, column name, SQL, alias and join settings. The other goes on a class and
 * holds a relation name and a base-type relation column. Both only store the values given through
 * constructors or named arguments.
 */
using System;

namespace PrivaVia.Database.Generic
{
	public enum Field { Simple, Derived, PrimaryKey, Ignored, ObjectRelation, NullableWithDBDefault }

	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class MappingAttribute : Attribute
	{
		private Field _field = Field.Simple;
		private string _columnName = null;
		private string _sql;
		private string _alias;

		public bool PrimaryKeyAutoIncrement { get { return primaryKeyAutoIncrement; } set { primaryKeyAutoIncrement = value; } }
		public string Sql { get { return _sql; } set { _sql = value; } }
		public Field Field { get { return _field; } set { _field = value; } }
		public string ColumnName { get { return _columnName; } set { _columnName = value; } }
		public string Alias { get { return _alias; } set { _alias = value; } }
		public bool IgnoreForUpdate { get; set; }
		public string[] JoinAttributes { get { return _joinAttributes; } set { _joinAttributes = value; } }

		/// <summary>
		/// Starts as a two-element array of nulls, so JoinAttributes is non-null unless a caller
		/// sets it to null.
		/// </summary>
		private string[] _joinAttributes = new string[2];

		/// <summary>
		/// Starts true, so PrimaryKeyAutoIncrement reads true unless the attribute sets it false.
		/// </summary>
		private bool primaryKeyAutoIncrement = true;

		/// <summary>
		/// Both constructors leave ColumnName null; the parameterless one keeps Field at Simple.
		/// </summary>
		public MappingAttribute() { _field = Field.Simple; _columnName = null; }
		public MappingAttribute(Field field) { _field = field; _columnName = null; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class RelationAttribute : Attribute
	{
		private string relationName;
		private string baseTypeRelationColumn;

		public virtual String RelationName { get { return relationName; } set { relationName = value; } }
		public String BaseTypeRelationColumn { get { return baseTypeRelationColumn; } set { baseTypeRelationColumn = value; } }

		public RelationAttribute(string relationName) { this.relationName = relationName; baseTypeRelationColumn = null; }
		public RelationAttribute() { relationName = null; baseTypeRelationColumn = null; }
	}
}
