/*
 * Maps an ActionCodeRequirement row that pairs a journal plan enum item with the action code item
 * or category it requires. The two titles are derived columns looked up in EnumTypeItems, not
 * stored fields.
 */
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.Case;

[RelationAttribute("ActionCodeRequirement")]
public class ActionCodeRequirement
{
    [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
    public long Id { get; set; }

    public int JournalPlanEnumTypeItemId { get; set; }

    public int ActionCodeEnumTypeItemId { get; set; }

    [Mapping(Field.Derived, Sql = "select title from EnumTypeItems where Id = JournalPlanEnumTypeItemId")]
    public string JournalPlanTitle { get; set; }

    [Mapping(Field.Derived, Sql = "select title from EnumTypeItems where Id = ActionCodeEnumTypeItemId")]
    public string ActionCodeTitle { get; set; }

    /// <summary>
    /// This constructor leaves both ids at zero. SaveRequirements fills in the journal plan id
    /// afterwards, and the caller sets the action code id.
    /// </summary>
    public ActionCodeRequirement() { }

    public ActionCodeRequirement(int journalPlanEnumTypeItemId, int actionCodeEnumTypeItemId)
    {
        JournalPlanEnumTypeItemId = journalPlanEnumTypeItemId;
        ActionCodeEnumTypeItemId = actionCodeEnumTypeItemId;
    }

}
