/*
 * Holds one property key, Tasks, valued exactly as its identifier.
 */
namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.TaskGuideScript.Constants;

public static class PropertyKeys
{
    public const string Tasks = "Tasks";
}
