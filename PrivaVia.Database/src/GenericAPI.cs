/*
 * Lists the distinct values of one column in a named table, sorted and optionally prefix-matched,
 * using a DBHandler created with each instance.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace PrivaVia.Database
{
  public class GenericAPI
  {
    protected DBHandler db = null;

    /// <summary>
    /// Constructor.
    /// </summary>
    public GenericAPI()
    {
      db = new DBHandler();
    }

    public DataTable GetMatchingDistinct(String text, ref Boolean foundByName, String dataTable, String columnName)
    {
      // Table and column names cannot be SQL parameters, so they are bracket-quoted instead; only
      // the search text is passed as a parameter.
      columnName = QuoteIdentifier(columnName);
      dataTable = QuoteIdentifier(dataTable);
      SqlCommand cmd = db.NewCommand();
      String selectClause = @"SELECT DISTINCT " + columnName + @"
                     FROM " + dataTable;
      // Null text returns every value, blanks included. Empty text returns all non-blank values,
      // and other text matches values starting with it, for example "ab" becomes LIKE 'ab%'.
      if (text != null)
      {
        text = text.Trim();
        if (text.Length > 0)
        {
          selectClause += @" WHERE " + columnName + @" LIKE @text AND " + columnName + @" IS NOT NULL AND LTRIM(RTRIM(" + columnName + @")) <> ''";
          cmd.Parameters.AddWithValue("@text", text + "%");
        }
        else
        {
          selectClause += @" WHERE " + columnName + @" IS NOT NULL AND LTRIM(RTRIM(" + columnName + @")) <> ''";
        }
      }

      selectClause += @" ORDER BY " + columnName;
      foundByName = true;

      cmd.CommandText = selectClause;
      DataSet ds = db.SqlQuery(cmd);

      return ds.Tables[0];
    }

    private static string QuoteIdentifier(string name)
    {
      if (string.IsNullOrEmpty(name))
        return name;
      string[] parts = name.Split('.');
      for (int i = 0; i < parts.Length; i++)
        parts[i] = "[" + parts[i].Trim().TrimStart('[').TrimEnd(']').Replace("]", "]]") + "]";
      return string.Join(".", parts);
    }
  }
}
