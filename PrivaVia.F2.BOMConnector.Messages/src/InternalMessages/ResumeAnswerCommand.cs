/*
 * Command to resume work on an answer for one matter node.
 */
namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class ResumeAnswerCommand
    {
        public long MatterNodeId { get; set; }
    }
}
