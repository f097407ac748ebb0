/*
 * Collects the outcome of a script run: success, output, custom log text, error messages, and the
 * resulting case, dossier and writable imported cases.
 */
using System;
using System.Collections.Generic;
using PrivaVia.F2.Scripting.Interface;

namespace PrivaVia.Cabinet.Server.Scripting
{
    public class ScriptExecutionResult
    {
        public bool Success { get; set; }
        public object Output { get; set; }
        public string CustomLogOutput { get; set; }
        public List<string> Errors { get; set; }

        public ICaseResult Case { get; set; }
        public IDossierResult Dossier { get; set; }

        public IReadOnlyCollection<ICaseResult> ImportedWritableCases { get; set; }

        /// <summary>
        /// Builds a failed result holding just this message; every other member is left at its
        /// default.
        /// </summary>
        public static ScriptExecutionResult Error(string message) => new ScriptExecutionResult {Success = false, Errors = new List<string> {message}};

        /// <summary>
        /// Only the exception's Message is kept; the stack trace and inner exceptions are dropped.
        /// </summary>
        public void AddError(Exception error)
        {
            AddError(error.Message);
        }

        /// <summary>
        /// The error list is created on first use, and adding any error sets Success to false.
        /// </summary>
        public void AddError(string error)
        {
            if (Errors == null) Errors = new List<string>();
            Errors.Add(error);
            Success = false;
        }
    }
}
