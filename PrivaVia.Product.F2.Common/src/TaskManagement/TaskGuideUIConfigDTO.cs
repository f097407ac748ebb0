
/*
 * Holds per-guide UI switches: prompting for an ignore comment, optional auto-navigation, hiding
 * case info and setup, and the Ruby field-value format flag.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class TaskGuideUIConfigDTO
    {
        public bool PromptForIgnoreComment { get; set; }

        public AutoNavigateEnum? AutoNavigate { get; set; }
        public bool HideCaseInfo { get; set; }
        public bool HideSetup { get; set; }

        public bool RubyScriptsExpectFieldValuesAsStrings { get; set; }
    }
}
