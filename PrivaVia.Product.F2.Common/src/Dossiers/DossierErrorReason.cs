/*
 * Exposes dossier error reasons as static properties, each built by the base class's
 * CreateErrorReason from a fixed key string. Because these are expression-bodied getters, every
 * read calls CreateErrorReason again rather than returning a stored instance.
 */
using PrivaVia.ErrorHandling;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class DossierErrorReason : ErrorReason
    {
        /// <summary>
        /// Adding a reason means adding a property with a new key string; the key is the only value
        /// passed to CreateErrorReason.
        /// </summary>
        public static ErrorReason CaseClosed => CreateErrorReason("DossierCaseClosed");
        public static ErrorReason NoReadAccess => CreateErrorReason("DossierNoReadAccess");
        public static ErrorReason NoWriteAccess => CreateErrorReason("DossierNoWriteAccess");
        public static ErrorReason OnMeeting => CreateErrorReason("DossierOnMeeting");

        public static ErrorReason BadTitle => CreateErrorReason("DossierBadTitle");
        public static ErrorReason BadCPR => CreateErrorReason("DossierBadCPR");

        public static ErrorReason BadCaseNumber => CreateErrorReason("DossierBadCaseNumber");
        public static ErrorReason BadResponsible => CreateErrorReason("DossierBadResponsible");
        public static ErrorReason CaseNotFound => CreateErrorReason("DossierCaseNotFound");
        public static ErrorReason NoResponsible => CreateErrorReason("DossierNoResponsible");
        public static ErrorReason DocumentNoWriteAccess => CreateErrorReason("DossierDocumentNoWriteAccess");
        public static ErrorReason DocumentNotFound => CreateErrorReason("DossierDocumentNotFound");
        public static ErrorReason NotFound => CreateErrorReason("DossierNotFound");
    }
}
