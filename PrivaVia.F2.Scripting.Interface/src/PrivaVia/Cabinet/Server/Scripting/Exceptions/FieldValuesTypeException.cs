/*
 * Exception carrying a list of error messages instead of a base message; the parameterless
 * constructor starts with an empty list.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Scripting.Exceptions
{
    public class FieldValuesTypeException : Exception
    {
        public List<string> Errors { get; set; }

        public FieldValuesTypeException(): this(new List<string>()) { }

        public FieldValuesTypeException(List<string> messages)
        {
            Errors = messages;
        }
    }
}
