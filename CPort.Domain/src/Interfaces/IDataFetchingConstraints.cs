namespace CPort.Domain.Interfaces
{
    /// <summary>
    /// A limit reported as null means no limit is set.
    /// </summary>
    public interface IDataFetchingConstraints
    {
        /// <remarks>
        /// Returns null if no limit is set, otherwise <see cref="int"/>.
        /// </remarks>       
        int? MaxRows { get; }

        /// <remarks>
        /// Returns null if no limit is set, otherwise <see cref="int"/>.
        /// </remarks>
        int? TimeoutSeconds { get; }
    }
}
