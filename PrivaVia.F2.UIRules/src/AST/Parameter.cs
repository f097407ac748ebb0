namespace PrivaVia.F2.UIRules.AST
{
    /// <summary>
    /// A parameter of a typed function: its type name and its name, placed at the name.
    /// </summary>
    public sealed class Parameter<T>
    {
        private Parameter(string pType, string pName, T extra) { this.pType = pType; this.pName = pName; this.extra = extra; }

        public static Parameter<T> NewParameter(string pType, string pName, T extra) => new Parameter<T>(pType, pName, extra);

        public string pType { get; }
        public string pName { get; }
        public T extra { get; }
        public T Extra => extra;
    }
}
