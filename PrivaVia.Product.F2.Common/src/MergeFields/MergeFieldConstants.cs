/*
 * Holds the key prefixes that sort merge fields by origin: case and dossier data, documents, and
 * the party roles nested under case and dossier. Each constant is a get-only property that returns
 * a fixed literal. The two nested classes each add a predicate that reports whether a key begins
 * with one of their party prefixes.
 */
namespace PrivaVia.Product.F2.Common.MergeFields
{
    public static class MergeFieldConstants
    {
        public static string CaseVarData => "case_vardata_";

        public static string CaseFieldData => "case_fielddata_";

        public static string Case => "case_";

        public static string Document => "document_";

        public static string Dossier => "dossier_";

        public static string NodePartySuffix => "_org";

        public static class CaseParties
        {
            public static string InvolvedParty => "case_party_";

            public static string SupplCaseWorkers => "case_supplcaseworkers_";

            public static string SupplUnits => "case_supplunits_";

            public static string Responsible => "case_responsible_";


            /// <summary>
            /// Returns true when key starts with any of the four case party prefixes. For example,
            /// "case_party_name" is true, but "case_vardata_x" is false because the bare Case
            /// prefix is not checked. key must not be null.
            /// </summary>
            public static bool HasCasePartyPrefix(string key)
            {
                return
                    key.StartsWith(InvolvedParty) ||
                    key.StartsWith(SupplCaseWorkers) ||
                    key.StartsWith(SupplUnits) ||
                    key.StartsWith(Responsible);
            }
        }

        public static class DossierParties
        {
            public static string InvolvedParty => "dossier_party_";

            public static string SupplCaseWorkers => "dossier_supplcaseworkers_";

            public static string SupplUnits => "dossier_supplunits_";

            public static string Sender => "dossier_sender_";

            public static string ReplyTo => "dossier_replyto_";

            public static string Receivers => "dossier_receivers_";

            public static string CcReceivers => "dossier_ccreceivers_";
            public static string BccReceivers => "dossier_bccreceivers_";

            public static string Responsible => "dossier_responsible_";


            /// <summary>
            /// Same test over the nine dossier party prefixes: "dossier_ccreceivers_x" matches,
            /// while a plain "dossier_title" does not.
            /// </summary>
            public static bool HasDossierPartyPrefix(string key)
            {
                return
                    key.StartsWith(InvolvedParty) ||
                    key.StartsWith(SupplCaseWorkers) ||
                    key.StartsWith(SupplUnits) ||
                    key.StartsWith(Sender) ||
                    key.StartsWith(ReplyTo) ||
                    key.StartsWith(Receivers) ||
                    key.StartsWith(CcReceivers) ||
                    key.StartsWith(BccReceivers) ||
                    key.StartsWith(Responsible);
            }
        }
    }
}
