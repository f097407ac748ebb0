using System;

namespace PrivaVia.Cabinet.Server.Server.Extensions
{
    /// <summary>
    /// Arguments to the function ExtensionSearchDataHandler.CreateOrMergeWithExisting().
    /// </summary>
    public class ExtensionSearchDataArgs
    {
        /// <summary>
        /// An array of bool values to populate bool1 - bool5. 
        /// </summary>
        public bool?[] BoolColumns { get; set; }

        /// <summary>
        /// An array of int values to populate int1 - int5. 
        /// </summary>
        public int?[] IntColumns { get; set; }

        /// <summary>
        /// An array of string values to populate text1 - text10.
        /// </summary>
        public string[] StringColumns { get; set; }

        /// <summary>
        /// An array of datetime values to populate dateTime1 - dateTime5.
        /// </summary>
        public DateTime?[] DateTimeColumns { get; set; }

        /// <summary>
        /// Creates a new instance with empty value buckets.
        /// </summary>
        public ExtensionSearchDataArgs()
        {
            // Array sizes match the numbered columns: 5 bool, 5 int, 10 text and 5 date fields.
            // Shorter arrays cause index errors when the values are copied.
            BoolColumns = new bool?[5];
            IntColumns = new int?[5];
            StringColumns = new string[10];
            DateTimeColumns = new DateTime?[5];
        }
    }
}
