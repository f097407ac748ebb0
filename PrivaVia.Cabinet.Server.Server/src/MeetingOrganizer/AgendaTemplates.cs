/*
 * Meeting template kinds: partial minutes, agenda and minutes headers, items and footers, a
 * participant material front page, and an initial description.
 */
namespace PrivaVia.Cabinet.Server.Server.MeetingOrganizer
{
    public enum AgendaTemplates
    {
        PartialMinutes          ,// 0
        AgendaHeader            ,// 1
        AgendaItem              ,// 2
        AgendaFooter            ,// 3
        MinutesHeader           ,// 4
        MinutesItem             ,// 5
        MinutesFooter           ,// 6
        ParticipantMaterialFrontPage ,// 7
        InitialDescriptionAndComment // 8
    }
}
