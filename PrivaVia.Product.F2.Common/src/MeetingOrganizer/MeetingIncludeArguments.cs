/*
 * Lists the optional parts to load with meetings, plus filters for completed meetings and an
 * optional year.
 */
namespace PrivaVia.Product.F2.Common.MeetingOrganizer
{
    public class MeetingIncludeArguments
    {
        public bool LoadAgenda { get; set; }
        public bool LoadMinutes { get; set; }
        public bool CompletedOnly { get; set; }
        public bool LoadMeetingDossiersBucket { get; set; }
        public int? Year { get; set; }
    }
}
