/*
 * Maps a row of the CPRSubscribers relation, keyed by a document id that callers supply rather
 * than the database. The constructor strips the hyphen from the stored CPR number.
 */
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.CPR
{
  [Relation("CPRSubscribers")]
  public class CPRSubscriber
  {
    [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = false)]
    public int DocId { get; protected set; }

    public string CPRNumber { get; protected set; }

    public CPRSubscriber()
    {
    }

    public CPRSubscriber(int docId, string cprNumber)
    {
      DocId = docId;
      CPRNumber = PrivaVia.CPR.CPRUtility.StripCPRHyphen(cprNumber);
    }
  }
}
