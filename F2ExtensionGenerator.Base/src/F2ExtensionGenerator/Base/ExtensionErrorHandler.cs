/*
 * Routes parser errors one of two ways, chosen once at construction. In collecting mode each
 * message is appended to an internal list that GetErrors returns. Otherwise the first error stops
 * processing: messages are thrown as a ParserException, and exceptions are rethrown.
 */
using PrivaVia.StringUtility;
using F2ExtensionGenerator.Base.Specification;
using System;
using System.Collections.Generic;

namespace F2ExtensionGenerator.Base
{
    public class ExtensionErrorHandler 
    {
        private bool CollectErrors { get; set; }
        private List<string> Errors = new List<string>();
        public ExtensionErrorHandler(bool collectErrors = false)
        {
            CollectErrors = collectErrors;
        }

        public void handleError(String message)
        {
            if (CollectErrors)
                Errors.Add(message);
            else
                throw new ParserException(message);
        }

        public void handleException(Exception ex)
        {
            if (CollectErrors)
                Errors.Add(ex.Message);
            else
                throw ex;
        }

        /// <summary>
        /// An empty list is ignored in both modes. In throwing mode all messages are joined with
        /// newlines into one exception, so ["a","b"] gives "Parser error(s):a", a newline, then
        /// "b".
        /// </summary>
        public void handleErrors(List<string> errors)
        {
            if (errors.Count > 0)
            {
                if (CollectErrors)
                    Errors.AddRange(errors);
                else
                {
                    string msg = "Parser error(s):" + Utility.Join(Environment.NewLine, errors);
                    throw new ParserException(msg);
                }
            }
        }

        public List<string> GetErrors()
        {
            // Returns the list itself, not a copy, so it keeps growing with later errors.
            return Errors;
        }
    }
}
