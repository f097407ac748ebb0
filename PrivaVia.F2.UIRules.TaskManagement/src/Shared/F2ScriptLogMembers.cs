/*
 * Member names for the script log's two write methods.
 */
namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Shared;

public class F2ScriptLogMembers
{
    public const string Write = "Write";
    public const string WriteLine = "WriteLine";
}
