using System;
using System.Collections.Generic;

namespace PrivaVia.F2.CSearch.Common
{
    /// <summary>
    /// ParseErrorException is thrown when errors are encountered when parsing query string (it is a WebException Status=BadRequest from OpenSearch
    /// </summary>
    public class ParseErrorException : Exception
    {
        /// <summary>
        /// Constructors only pass the message on to Exception; no extra state is kept.
        /// </summary>
        public ParseErrorException() { }

        public ParseErrorException(string message) : base(message) { }
    }
    /// <summary>
    /// What the parser found in a query string, used to show or rewrite field and interval
    /// references.
    /// </summary>
    public class ParseResultsDTO
    {
        /// <summary>
        /// Information about the parsed field references in the search string
        /// </summary>
        public List<ParsedFieldInfo> Fields { get; set; }

        /// <summary>
        /// Information about the intervals (like 'xxxYYY=[2015-01-01, 2018-01-01}zzzTTT' in the search string)
        /// </summary>
        public List<IntervalInfo> Intervals { get; set; }
    }

    /// <summary>
    /// A field reference as found in the query, with its raw Text kept so it can be located and
    /// replaced.
    /// </summary>
    public class ParsedFieldInfo
    {
        /// <summary>
        /// The name of the field
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// The localized name as defined in resources for the field
        /// </summary>
        public string LocalizedFieldName { get; set; }

        /// <summary>
        /// The text indicating the field name and context - useful for replacing search terms in the query string.
        /// </summary>
        public string Text { get; set; }
    }

    /// <summary>
    /// An interval found in the query; From and To are kept as strings.
    /// </summary>
    public class IntervalInfo
    {
        /// <summary>
        /// Raw field name as written in the query, next to its localized form.
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// The localized name as defined in resources for the field
        /// </summary>
        public string LocalizedFieldName { get; set; }

        /// <summary>
        /// The extracted from part of the interval. Will be a string representation of the native value (i.e. a date representation for a date field) for the 
        /// </summary>
        public string From { get; set; }

        /// <summary>
        /// The extracted to part of the interval
        /// </summary>
        public string To { get; set; }
    }
}
