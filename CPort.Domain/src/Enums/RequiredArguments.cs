namespace CPort.Domain.Enums
{
    /// <summary>
    /// None is for operators with no arguments, such as HasValue and IsEmpty.
    /// </summary>
    public enum RequiredArguments
    {
        None,
        One,
        Two,

        /// <summary>
        /// Special meaning used by 'In' operations.
        /// </summary>
        Any
    }
}
