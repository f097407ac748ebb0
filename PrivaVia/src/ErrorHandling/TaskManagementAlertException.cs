/*
 * Serializable exception for a task-management alert, derived directly from Exception, with
 * parameterless, message and deserialization constructors but no inner-exception overload.
 */
using System;
using System.Runtime.Serialization;

namespace PrivaVia.ErrorHandling
{
    [Serializable]
    public class TaskManagementAlertException : Exception
    {
        public TaskManagementAlertException()
        {
        }

        public TaskManagementAlertException(string message)
            : base(message)
        {
        }

        protected TaskManagementAlertException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
