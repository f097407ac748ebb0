using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace PrivaVia.Database
{
    /// <summary>
    /// Fluent wrapper over a SqlCommand built by DBHandler. Parameter methods return this, so calls
    /// can be chained before execution.
    /// </summary>
    public class DBCommand
    {

        /// <summary>
        /// Reference to the <see cref="DBHandler"/> object.
        /// </summary>
        protected DBHandler DB { get; set; }

        /// <summary>
        /// The underlying <see cref="SqlCommand"/> object.
        /// </summary>
        protected SqlCommand Command { get; set; }

        public DBCommand(DBHandler db, string sql)
        {
            this.DB = db;
            this.Command = db.BuildCommand(sql);
        }

        /// <summary>
        /// Adds a non-null parameter based on the object type.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        public DBCommand Parameter(string name, object value)
        {
            SqlParameter param = Command.CreateParameter();
            param.ParameterName = name;
            // A null value here is not converted to DBNull. Callers must pass DBNull.Value to send
            // SQL NULL.
            param.Value = value;
            Command.Parameters.Add(param);
            return this;
        }

        /// <summary>
        /// Adds a non-null parameter of a given SQL type.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="type">The type of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        public DBCommand Parameter(string name, SqlDbType type, object value)
        {
            SqlParameter param = Command.CreateParameter();
            param.ParameterName = name;
            param.SqlDbType = type;
            param.Value = value;
            Command.Parameters.Add(param);
            return this;
        }

        /// <summary>
        /// Adds a non-null parameter of a given size with the specified value.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="size">The size of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        public DBCommand Parameter(string name, int size, object value)
        {
            SqlParameter param = Command.CreateParameter();
            param.ParameterName = name;
            param.Size = size;
            param.Value = value;
            Command.Parameters.Add(param);
            return this;
        }

        /// <summary>
        /// Adds a non-null parameter of a given SQL type and size with the specified value.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="type">The type of the parameter.</param>
        /// <param name="size">The size of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        public DBCommand Parameter(string name, SqlDbType type, int size, object value)
        {
            SqlParameter param = Command.CreateParameter();
            param.ParameterName = name;
            param.SqlDbType = type;
            param.Size = size;
            param.Value = value;
            Command.Parameters.Add(param);
            return this;
        }

        /// <summary>
        /// Sets the command timeout in seconds.
        /// </summary>
        /// <param name="timeout">A timespan object.</param>
        public DBCommand Timeout(TimeSpan timeout)
        {
            // The fractional part is truncated, so 1.9 seconds becomes 1. A timeout of zero means
            // SqlCommand waits indefinitely.
            Command.CommandTimeout = (int)timeout.TotalSeconds;
            return this;
        }

        /// <summary>
        /// Executes the command with a data adapter and returns a query of <see cref="IDataRow"/>.
        /// </summary>
        /// <returns>A query of <see cref="IDataRow"/>.</returns>
        public IEnumerable<IDataRow> Query()
        {
            // The command runs when the enumeration starts, not when Query is called. Each new
            // enumeration runs it again. All rows are loaded into memory first.
            SqlDataAdapter adapter = new SqlDataAdapter(Command);
            DataSet ds = new DataSet();
            adapter.Fill(ds, "Result");
            foreach (DataRow row in ds.Tables[0].Rows)
                yield return new DataRowWrapper(row);
        }

        /// <summary>
        /// Executes the command with a data adapter and returns a query of <see cref="IDataRow"/>.
        /// </summary>
        /// <param name="mapper">
        /// An expression which is called with each row in the output to map the Results to some other form.
        /// </param>
        /// <returns>A query of <see cref="IDataRow"/>.</returns>
        public IEnumerable<T> Query<T>(Func<IDataRow, T> mapper) => Query().Select(mapper);

        /// <summary>
        /// Executes the command with a data reader and returns a query of <see cref="IDataRow"/>.
        /// </summary>
        /// <returns>A query of <see cref="IDataRow"/>.</returns>
        public IEnumerable<IDataRow> Read()
        {
            // Execution is deferred. The connection opens and the reader runs when enumeration
            // starts, and the reader is disposed when enumeration ends or is abandoned.
            DB.Open();
            using (SqlDataReader r = Command.ExecuteReader())
            {
                var wrapper = new DataRowSqlDataReaderWrapper(r);
                while (r.Read())
                {
                    // The same wrapper instance is yielded for every row and reads the reader's
                    // current row. Values must be copied out before advancing; storing the
                    // wrappers gives stale rows.
                    yield return wrapper;
                }
            }
        }

        /// <summary>
        /// Executes the command with a data reader and returns a query of <see cref="IDataRow"/>.
        /// </summary>
        /// <param name="mapper">
        /// An expression which is called with each row in the output to map the Results to some other form.
        /// </param>
        /// <returns>A query of <see cref="IDataRow"/>.</returns>
        public IEnumerable<T> Read<T>(Func<IDataRow, T> mapper) => Read().Select(mapper);

        /// <summary>
        /// Executes the command and returns the first column of the first row cast to the desired type.
        /// </summary>
        /// <typeparam name="T">The type of the scalar.</typeparam>
        /// <returns>A single scalar of type T.</returns>
        public T Scalar<T>()
        {
            this.DB.Open();
            // Throws if the result is DBNull, or if there is no row, unless T accepts null. The
            // stored type must match T.
            return (T)this.Command.ExecuteScalar();
        }

        /// <summary>
        /// Executes the command and returns the first column of the first row cast to the desired type, or the
        /// default value of that type when there is no value.
        /// </summary>
        /// <typeparam name="T">The type of the scalar.</typeparam>
        /// <returns>A single scalar of nullable type T.</returns>
        public T? ScalarOrDefault<T>() where T : struct
        {
            this.DB.Open();
            object result = this.Command.ExecuteScalar();
            // The return type is T?, but on null this returns default(T) (for example 0) rather
            // than null.
            return result == DBNull.Value || result == null ? default(T) : (T)result;
        }

        /// <summary>
        /// Executes the command and returns the number of rows affected.
        /// </summary>
        /// <returns>The number of rows affected.</returns>
        public int Execute()
        {
            this.DB.Open();
            return this.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Executes the reader and returns the result in a <see cref="SqlDataReader"/> object.
        /// </summary>
        /// <returns>A <see cref="SqlDataReader"/>.</returns>
        public SqlDataReader ExecuteReader()
        {
            // The caller owns the returned reader and must dispose it. The connection stays in use
            // until then.
            DB.Open();
            return Command.ExecuteReader();
        }

        /// <summary>
        /// Returns the SQL command.
        /// </summary>
        /// <returns>The command out as a string.</returns>
        public override string ToString() => Command.CommandText;
    }
}
