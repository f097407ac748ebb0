namespace F2ExtensionGenerator.Base.Specification.DisplayTypes
{
    /// <summary>
    /// How a property is shown: the UIHint of the generated model property and the control name
    /// the client script uses.
    /// </summary>
    public abstract class DisplayType
    {
        public abstract string UIHint { get; }

        public virtual string JavaScriptName => UIHint;
    }
}
