/*
 * Signals that the user must respond to case help, optionally carrying a CaseHelpResult and a
 * ClientCaseHelpEvent stored in the exception's Data dictionary under fixed keys.
 */
using System;
using System.Runtime.Serialization;

using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.CaseHelp;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.DossierOperations.ErrorHandling
{
    [Serializable]
    public class CaseHelpException : UIApplicationException
    {
        private static LocalizeFormatDelegate @_;
        private const string CaseHelpResultKey = "CaseHelpResult";
        private const string CaseHelpEventKey = "CaseHelpEvent";

        public CaseHelpResult CaseHelpResult
        {
            // Returns null when the key is missing or holds another type, since the as cast does
            // not throw.
            get => Data[CaseHelpResultKey] as CaseHelpResult;
            set => Data[CaseHelpResultKey] = value;
        }

        public ClientCaseHelpEvent CaseHelpEvent
        {
            get => Data[CaseHelpEventKey] as ClientCaseHelpEvent;
            set => Data[CaseHelpEventKey] = value;
        }

        /// <summary>
        /// Assigns the localizer before any instance is built, so the default constructor can
        /// localize its message in the base call.
        /// </summary>
        static CaseHelpException() => @_ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

        public CaseHelpException() : base(@_("Must respond to casehelp")) { }
        public CaseHelpException(string message) : base(message) { }
        public CaseHelpException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
