/*
 * Kinds of merge field, each labelled through a Description attribute; Unknown is declared first
 * and so is 0, the value a field of this type holds before it is set.
 */
using System.ComponentModel;

namespace PrivaVia.Product.F2.Common.MergeFields {
    public enum MergeFieldType {
        [Description("")]
        Unknown,
        [Description("PhraseVariantKeys")]
        PhraseVariantKeys,
        [Description("Task guide variable")]
        TaskGuideVar,
        [Description("Task guide field")]
        TaskGuideField,
        [Description("Case")]
        Case,
        [Description("Case party")]
        CaseParty,
        [Description("Document")]
        Document,
        [Description("Dossier")]
        Dossier,
        [Description("Dossier party")]
        DossierParty
        
    }
}
