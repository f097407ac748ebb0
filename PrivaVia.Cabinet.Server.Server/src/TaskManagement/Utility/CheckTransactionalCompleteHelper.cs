using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.Utility
{
    public static class CheckTransactionalCompleteHelper
    {
        private static LocalizeFormatDelegate _;

        static CheckTransactionalCompleteHelper()
        {
            _ = FileLocalizer.Default.Localize;
        }

        /// <summary>
        /// Throws only when the task runs transactionally and has not completed; otherwise returns
        /// silently. The message names the action by actionName.
        /// </summary>
        public static void ThrowOnError(ICheckTransactionalComplete tc, string actionName)
        {
            if (tc.TransactionalTaskExecution && !tc.TransactionalComplete())
            {
                var subErrors = tc.GetErrorMessages().ToList();

                TransactionalCompleteException ex;
                // More than one sub error chooses the plural text, which also gets the count; zero
                // or one error uses the singular text.
                if (subErrors.Count > 1)
                    ex = new TransactionalCompleteException(_("The action '{0}' could not be completed due to {1} underlying errors. Correct the errors and try again.", actionName, subErrors.Count), subErrors);
                else
                    ex = new TransactionalCompleteException(_("The action '{0}' could not be completed due to an underlying error. Correct the error and try again.", actionName), subErrors);

                throw ex;
            }
        }

        /// <summary>
        /// Carries the individual errors next to the summary message; a null list becomes empty so
        /// callers can iterate without checks.
        /// </summary>
        public class TransactionalCompleteException : Exception
        {
            public List<string> SubErrors { get; private set; }

            public TransactionalCompleteException(string message, List<string> subErrors) : base(message)
            {
                SubErrors = subErrors ?? new List<string>();
            }
        }
    }
}
