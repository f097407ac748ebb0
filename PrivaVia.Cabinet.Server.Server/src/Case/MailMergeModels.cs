using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.Case
{

    /// <summary>
    /// An enumeration of merge fields
    /// </summary>
    public interface IMergeFieldDataIterator
    {
        /// <summary>
        /// Gets the contained fields
        /// </summary>
        IEnumerable<MergeField> GetFields();
    }

    /// <summary>
    /// A merge record
    /// </summary>
    public interface IMergeRecord
    {
        /// <summary>
        /// The fields contained in this record
        /// </summary>
        IReadOnlyCollection<MergeField> Fields { get; }
    }

    /// <summary>
    /// A merge list
    /// </summary>
    public interface IMergeList
    {
        /// <summary>
        /// The records of this list
        /// </summary>
        IReadOnlyList<IMergeRecord> Rows { get; }
    }
}
