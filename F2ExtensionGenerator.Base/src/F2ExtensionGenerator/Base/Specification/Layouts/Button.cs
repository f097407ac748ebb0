namespace F2ExtensionGenerator.Base.Specification.Layouts
{
    /// <summary>
    /// The text and help text of a list field's button.
    /// </summary>
    public class Button
    {
        public string Text { get; set; }
        public string HelpText { get; set; }
    }
}
