/*
 * Kinds of value an item action can set, covering the item itself, its case, scripts, parties,
 * extension data and sending; no value is explicit, so each number is the member's position.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public enum ItemActionValueType
    {
        Keyword,
        Deadline,
        Status,
        Navigation,
        ProgressCode,
        ResponsiblePartyNo,
        ResponsibleOrganizationNo,
        Access,
        Journalized,

        CaseTitle,
        CaseRelation,
        CaseTaskGuide,
        CaseFieldValue,
        CaseJournalPlan,
        CaseActionCode,
        CaseDisposalCode,
        CaseKeyword,
        CaseResponsiblePartyNo,
        CaseResponsibleOrganizationNo,
        CaseDeadline,
        /// <summary>
        /// These two names match their numbers, 20 and 21, because CaseTitle is 9 and each later
        /// member adds one.
        /// </summary>
        OBSOLETE20,
        OBSOLETE21,
        CaseSecurityGroup,
        SecurityGroup,
        ExtensionData,
        Script,
        CaseTaskGuideScript,

        PartiesAction,
        CasePartiesAction,
        TaskGuideScript,
        CaseFieldSourceFieldName,
        CaseConnectionCaseField,
        CaseConnectionCreatedCaseField,
        CaseFieldExpr,
        SendDossier,

        /// <summary>
        /// Send options follow SendDossier at 34, so SendVia is 35 and OutputManagerChannel is 41.
        /// </summary>
        SendVia,
        DigitalMailV3MailType,
        DigitalMailV3EvaluationType,
        DigitalMailV3IsReplyable,
        DigitalMailV3SendAsMandatory,
        OutputManagerPostalType,
        OutputManagerChannel
    }
}
