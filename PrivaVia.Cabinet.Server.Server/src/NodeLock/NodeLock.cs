/*
 * Table mappings for node locks: NodeLock links a node id, its caller-assigned key, to a lock
 * definition id, and NodeLockDefinition is a named, described lock with a generated Id.
 */
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.NodeLock
{
  [Relation("NodeLock")]
  internal class NodeLock
  {
    [Mapping(Field.PrimaryKey, ColumnName = "NodeId", PrimaryKeyAutoIncrement = false)]
    public long NodeId { get; set; }
    public int LockId { get; set; }
  }

  [Relation("NodeLockDefinition")]
  public class NodeLockDefinition
  {
    [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
    public int Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
  }
}
