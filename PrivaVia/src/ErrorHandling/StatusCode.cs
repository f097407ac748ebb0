/*
 * Result object pairing a success flag with a list of Error values, convertible to and from bool
 * so a method can return either plain true/false or a detailed failure. MergeErrorsFrom folds
 * results together, and ToString joins the errors' texts with ". ", so errors A and B give "A. B".
 */
using System.Collections.Generic;
using PrivaVia.StringUtility;

namespace PrivaVia.ErrorHandling
{
    public class StatusCode
    {
        private bool _ok;
        private List<Error> _errors;

        public bool Ok
        {
            get { return _ok; }
            set { _ok = value; }
        }

        public List<Error> Errors
        {
            get { return _errors; }
            set { _errors = value; }
        }

        public StatusCode(bool ok)
        {
            Ok = ok;
            Errors = new List<Error>();
        }

        public StatusCode(string message)
        {
            Ok = false;
            Errors = new List<Error>();
            Errors.Add(new Error(FormatedString.FromRaw(message)));
        }

        public StatusCode(bool ok, Error error)
        {
            Ok = ok;
            Errors = new List<Error> { error };
        }

        /// <summary>
        /// Ok follows the list: any entry means failure and the given list object itself is kept;
        /// an empty list means success with a fresh list.
        /// </summary>
        public StatusCode(List<Error> errors)
        {
            if (errors.Count > 0)
            {
                Ok = false;
                Errors = errors;
            }
            else
            {
                Ok = true;
                Errors = new List<Error>();
            }
        }

        public StatusCode(bool ok, List<Error> errors)
        {
            Ok = ok;
            Errors = errors;
        }

        /// <summary>
        /// Mutates this instance by appending c's errors and ANDing the flags, so true merged with
        /// false gives false; returning this allows chained merges.
        /// </summary>
        public StatusCode MergeErrorsFrom(StatusCode c)
        {
            Errors.AddRange(c.Errors);
            Ok = Ok && c.Ok;
            return this;
        }

        public static implicit operator bool(StatusCode c)
        {
            return c.Ok;
        }

        public static implicit operator StatusCode(bool ok)
        {
            return new StatusCode(ok);
        }

        public override string ToString()
        {
            string s = "";
            foreach (var e in Errors)
                s += (s.Length == 0 ? "" : ". ") + e.ToString();

            return s;
        }

    }
}
