/*
 * Describes a reorder with three values: MoveId is the item that moves, RefId is an optional
 * reference item, and NewPosition gives the PositionType placement.
 */
namespace PrivaVia.Product.F2.Common.EnumType
{
    /// <summary>
    /// Used in ExportTypeAdministration, in reordering windows
    /// </summary>
    public class EnumTypeMoveArgs
    {
        public int          MoveId { get; set; }
        public int?         RefId { get; set; }
        public PositionType NewPosition { get; set; }

        public EnumTypeMoveArgs() { }
        public EnumTypeMoveArgs(int moveId, int? refId, PositionType newPosition)
        {
            MoveId = moveId;
            RefId = refId;
            NewPosition = newPosition;
        }
    }
}
