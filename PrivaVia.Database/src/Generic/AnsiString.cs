namespace PrivaVia.Database.Generic
{
    /// <summary>
    /// A build in type for strings non-unicode strings in Sql Server and Orcale
    /// </summary>
    public struct AnsiString
    {
        /// <summary>
        /// Gets or sets the value of the ansi string
        /// </summary>
        public string Value { get; private set; }

        /// <summary>
        /// Initializes a new instance of the PrivaVia.Database.Generic.AnsiString struct.
        /// </summary>
        /// <param name="s">The ansicstring</param>
        public AnsiString(string s)
            : this ()
        {
            // The value is stored as given, so a null string stays null and the wrapper does no
            // conversion or length check.
            Value = s;
        }

        /// <summary>
        /// Returns a string that represents this object.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns the wrapped string unchanged, which is null for a default-constructed
            // struct.
            return Value;
        }
    }
}
