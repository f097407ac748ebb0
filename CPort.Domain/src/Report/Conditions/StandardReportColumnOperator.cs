/*
 * Defines the twelve built-in column operators and which of them each column data type offers by
 * default. Every operator property builds a new ReportColumnOperator on each read. Callers can
 * therefore change a result freely, but must compare operators by Id rather than by reference.
 * Name stays null and ArgumentNumber stays One unless set here, and GetDefaultOperators hands out
 * Id strings rather than objects.
 */
using CPort.Domain.Enums;
using System.Collections.Generic;

namespace CPort.Domain.Report.Conditions
{
    public class StandardReportColumnOperator
    {
        /// <summary>
        /// Returns a new list of operator Ids on each call, chosen by a switch on the data type;
        /// the order within each list is fixed by this code.
        /// </summary>
        public static List<string> GetDefaultOperators(ReportColumnDataType columnType)
        {
            switch (columnType)
            {
                // Text offers all twelve operators, in the same order as AllOperators.
                case ReportColumnDataType.Text:
                    return new List<string>
                    {
                        StandardReportColumnOperator.EqualTo.Id,
                        StandardReportColumnOperator.NotEqualTo.Id,
                        StandardReportColumnOperator.GreaterThan.Id,
                        StandardReportColumnOperator.GreaterThanOrEqualTo.Id,
                        StandardReportColumnOperator.LessThan.Id,
                        StandardReportColumnOperator.LessThanOrEqualTo.Id,
                        StandardReportColumnOperator.StartsWith.Id,
                        StandardReportColumnOperator.NotStartsWith.Id,
                        StandardReportColumnOperator.Between.Id,
                        StandardReportColumnOperator.HasValue.Id,
                        StandardReportColumnOperator.IsEmpty.Id,
                        StandardReportColumnOperator.In.Id,
                    };
                // Number has eight: no StartsWith variants, and neither GreaterThanOrEqualTo nor
                // LessThanOrEqualTo.
                case ReportColumnDataType.Number:
                    return new List<string>
                    {
                        StandardReportColumnOperator.EqualTo.Id,
                        StandardReportColumnOperator.NotEqualTo.Id,
                        StandardReportColumnOperator.IsEmpty.Id,
                        StandardReportColumnOperator.HasValue.Id,
                        StandardReportColumnOperator.GreaterThan.Id,
                        StandardReportColumnOperator.LessThan.Id,
                        StandardReportColumnOperator.In.Id,
                        StandardReportColumnOperator.Between.Id
                    };
                // DateTime has five: the emptiness checks, strict comparisons and Between, with no
                // equality operator.
                case ReportColumnDataType.DateTime:
                    return new List<string>
                    {
                        StandardReportColumnOperator.IsEmpty.Id,
                        StandardReportColumnOperator.HasValue.Id,
                        StandardReportColumnOperator.GreaterThan.Id,
                        StandardReportColumnOperator.LessThan.Id,
                        StandardReportColumnOperator.Between.Id
                    };
                // Bool has four: equality, inequality and the two emptiness checks.
                case ReportColumnDataType.Bool:
                    return new List<string>
                    {
                        StandardReportColumnOperator.EqualTo.Id,
                        StandardReportColumnOperator.NotEqualTo.Id,
                        StandardReportColumnOperator.IsEmpty.Id,
                        StandardReportColumnOperator.HasValue.Id
                    };
                // Reached only for values outside the enum, such as a cast integer, and falls back
                // to EqualTo alone.
                default:
                    return new List<string>
                    {
                        StandardReportColumnOperator.EqualTo.Id
                    };
            }
        }

        /// <summary>
        /// Builds a fresh list of the twelve standard operators on each read, with none of type
        /// Custom.
        /// </summary>
        public static List<ReportColumnOperator> AllOperators
        {
            get
            {
                // Listed in the same order as the Text case of GetDefaultOperators.
                return new List<ReportColumnOperator>
                {
                    StandardReportColumnOperator.EqualTo,
                    StandardReportColumnOperator.NotEqualTo,
                    StandardReportColumnOperator.GreaterThan,
                    StandardReportColumnOperator.GreaterThanOrEqualTo,
                    StandardReportColumnOperator.LessThan,
                    StandardReportColumnOperator.LessThanOrEqualTo,
                    StandardReportColumnOperator.StartsWith,
                    StandardReportColumnOperator.NotStartsWith,
                    StandardReportColumnOperator.Between,
                    StandardReportColumnOperator.HasValue,
                    StandardReportColumnOperator.IsEmpty,
                    StandardReportColumnOperator.In,
                };
            }
        }

        /// <summary>
        /// Keeps the default ArgumentNumber of One from ReportColumnOperator.
        /// </summary>
        public static ReportColumnOperator EqualTo => new ReportColumnOperator
        {
            Id = "Equals#cPortOperator",
            Type = ColumnOperatorType.Equals
        };

        public static ReportColumnOperator NotEqualTo => new ReportColumnOperator
        {
            Id = "NotEquals#cPortOperator",
            Type = ColumnOperatorType.NotEquals
        };

        public static ReportColumnOperator GreaterThan => new ReportColumnOperator
        {
            Id = "GreaterThan#cPortOperator",
            Type = ColumnOperatorType.GreaterThan
        };

        /// <summary>
        /// The Id spelling differs from the property name, so always read the Id from this property
        /// rather than composing it.
        /// </summary>
        public static ReportColumnOperator GreaterThanOrEqualTo => new ReportColumnOperator
        {
            Id = "GreaterThanOrEquals#cPortOperator",
            Type = ColumnOperatorType.GreaterThanOrEqual
        };

        /// <summary>
        /// GreaterThan and LessThan are the only comparisons offered to both Number and DateTime.
        /// </summary>
        public static ReportColumnOperator LessThan => new ReportColumnOperator
        {
            Id = "LessThan#cPortOperator",
            Type = ColumnOperatorType.LessThan
        };

        public static ReportColumnOperator LessThanOrEqualTo => new ReportColumnOperator
        {
            Id = "LessThanOrEqualTo#cPortOperator",
            Type = ColumnOperatorType.LessThanOrEqual
        };

        /// <summary>
        /// StartsWith and NotStartsWith appear only in the Text defaults.
        /// </summary>
        public static ReportColumnOperator StartsWith => new ReportColumnOperator
        {
            Id = "StartsWith#cPortOperator",
            Type = ColumnOperatorType.StartsWith
        };

        /// <summary>
        /// Maps to ColumnOperatorType.NotStartWith, whose spelling differs from this property's
        /// name.
        /// </summary>
        public static ReportColumnOperator NotStartsWith => new ReportColumnOperator
        {
            Id = "NotStartsWith#cPortOperator",
            Type = ColumnOperatorType.NotStartWith
        };

        /// <summary>
        /// Needs exactly two arguments, a lower and an upper bound.
        /// </summary>
        public static ReportColumnOperator Between => new ReportColumnOperator
        {
            Id = "Between#cPortOperator",
            Type = ColumnOperatorType.Between,
            ArgumentNumber = RequiredArguments.Two
        };

        /// <summary>
        /// Takes no arguments, and the same holds for IsEmpty.
        /// </summary>
        public static ReportColumnOperator HasValue => new ReportColumnOperator
        {
            Id = "HasValue#cPortOperator",
            Type = ColumnOperatorType.HasValue,
            ArgumentNumber = RequiredArguments.None
        };

        public static ReportColumnOperator IsEmpty => new ReportColumnOperator
        {
            Id = "IsEmpty#cPortOperator",
            Type = ColumnOperatorType.IsEmpty,
            ArgumentNumber = RequiredArguments.None
        };

        /// <summary>
        /// Tests a value against a list of values; takes any number of arguments.
        /// </summary>
        public static ReportColumnOperator In => new ReportColumnOperator
        {
            Id = "In#cPortOperator",
            Type = ColumnOperatorType.In,
            ArgumentNumber = RequiredArguments.Any
        };
    }
}
