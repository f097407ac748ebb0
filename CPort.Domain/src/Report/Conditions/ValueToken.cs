namespace CPort.Domain.Report.Conditions
{
    /// <summary>
    /// Represents <see cref="Value"/>.
    /// </summary>
    public class ValueToken
    {
        /// <summary>
        /// A condition argument, kept as a string whatever the column type.
        /// </summary>
        public ValueToken(string value)
        {
            Value = value;
        }

        /// <summary>
        /// Value to be used
        /// </summary>
        public string Value { get; set; }
    }
}
