/*
 * Maps an ActionCode row tying a node to one enum type item; the database assigns Id on insert.
 */
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.Case;

[RelationAttribute("ActionCode")]
public class ActionCode
{
    [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
    public long Id { get; set; }

    public long NodeId { get; set; }

    public int EnumTypeItemId { get; set; }
}
