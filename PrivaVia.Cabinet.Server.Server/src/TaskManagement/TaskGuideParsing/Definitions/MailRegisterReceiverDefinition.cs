/*
 * Adds no members of its own; all its data comes from PartyDefinition.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class MailRegisterReceiverDefinition : PartyDefinition
    {
        
    }
}
