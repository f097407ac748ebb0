using System;
using System.Data;
using System.Reflection;

namespace PrivaVia.Database {
    public class SQLAPITyped : SQLAPI {
        public SQLAPITyped(string dataname) : base(dataname) {
        }
        public SQLAPITyped(string dataname, string viewname) : base(dataname, viewname) {
        }

        public T Get<T>(int id) where T : new() {
            return ConvertRowToObject<T>(Get(id));
        }
        /// <summary>
        /// Fills a new T by matching public property and field names to the column names of the
        /// row's table, assigning values as stored, so a column whose type differs from the
        /// member's type makes SetValue throw.
        /// </summary>
        public T ConvertRowToObject<T>(DataRow row) where T : new() {

            T obj = new T();
            Type t = typeof(T);
            foreach (PropertyInfo pi in t.GetProperties()) {
                if (pi.CanWrite) {
                    // A missing column or a DBNull value leaves the property at its constructor
                    // default.
                    if (row.Table.Columns[pi.Name] != null && !(row[pi.Name] is DBNull)) {
                        pi.SetValue(obj, row[pi.Name]);
                    }
                }
            }
            foreach (var fi in t.GetFields()) {
                if (fi.IsPublic) {
                    if (row.Table.Columns[fi.Name] != null) {
                        // Unlike properties, a DBNull value is written to the field as null.
                        fi.SetValue(obj, row[fi.Name] is DBNull ? null : (row[fi.Name]));
                    }
                }
            }
            return obj;

        }
    }
}
