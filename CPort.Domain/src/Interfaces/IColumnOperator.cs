using CPort.Domain.Enums;

namespace CPort.Domain.Interfaces
{
    /// <summary>
    /// Type and ArgumentNumber together decide how a condition's arguments are read.
    /// </summary>
    public interface IColumnOperator
    {
        /// <summary>
        /// Specifies the type of operator.
        /// </summary>
        ColumnOperatorType Type { get; set; }

        /// <summary>
        /// Specifies the number of arguments this operator requires.
        /// </summary>
        RequiredArguments ArgumentNumber { get; set; }
    }
}
