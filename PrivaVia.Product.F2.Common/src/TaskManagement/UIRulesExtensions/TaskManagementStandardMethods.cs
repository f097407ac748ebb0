using PrivaVia.F2.UIRules.Utility.Methods;

namespace PrivaVia.Product.F2.Common.TaskManagement.UIRulesExtensions;

/// <summary>
/// The methods task guide expressions may call.
/// </summary>
public static class TaskManagementStandardMethods
{
    public static IMethodRepository BuildRepository() => StandardMethods.BuildRepository();
}
