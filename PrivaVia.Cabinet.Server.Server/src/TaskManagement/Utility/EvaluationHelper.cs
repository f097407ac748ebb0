/*
 * Enums for task-guide party references, covering how a reference is evaluated and which
 * identifier kind it holds, plus a text-or-expression choice for digital mail types.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement.Utility
{
    public enum TaskGuidePartyReferenceEvaluationEnum
    {
        Value,
        Expression,
        MergeText,
    }
    public enum TaskGuidePartyReferenceTypeEnum
    {
        PartyNo,
        Email,
        Login,
        CVRCPR,
        CasePartyItemKey,
        UserId,
        Phone,
    }

    public enum DigitalMailV3MailTypeEvaluationType
    {
        Text,
        Expression
    }
}
