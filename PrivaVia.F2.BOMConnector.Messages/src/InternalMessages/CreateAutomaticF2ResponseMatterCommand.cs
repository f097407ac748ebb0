/*
 * Command to create a response matter at a given creation URL, with title, sender name and email,
 * and optional responsible party and organization numbers.
 */
namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class CreateAutomaticF2ResponseMatterCommand
    {
        public string CreateMatterUrl { get; set; }
        public string Title { get; set; }
        public string SenderName { get; set; }
        public string SenderEMail { get; set; }
        public int? ResponsiblePartyNo { get; set; }
        public int? ResponsibleOrganizationNo { get; set; }
    }
}
