/*
 * Declares two empty classes with no members, which SendViaDefinition uses as the types of its
 * EMail and DigitalMail properties.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class EMailSendViaDefinition
    { }

    public class DigitalMailSendViaDefinition
    { }
}
