/*
 * Enumerations for the meeting module: the bucket levels a dossier can sit in, meeting and agenda
 * item kinds, confidentiality, agenda item mode and meeting component, plus a contract that
 * returns agenda template directories as strings.
 */
using PrivaVia.F2;
using System.Collections.Generic;
using System.ComponentModel;

namespace PrivaVia.Product.F2.Common.MeetingOrganizer {
    public enum MeetingDossiersBucketType {
        Forum,
        Meeting,
        AgendaItem
    }
    public enum MeetingType {
        Structured,
        Adhoc
    }
    public enum AgendaItemType
    {
        [Description("Decision point")]
        Decision,

        [Description("Information point")]
        Information
    }
    public enum AgendaItemConfidentiality
    {
        [Description("Open point")]
        Open,

        [Description("Closed point")]
        Closed,

        [Description("Intradepartmental point")]
        IntradepartmentalAndIntradepartmentalDossiersAreAllowedAccessed
    }
    /// <summary>
    /// Stored in a byte; the values are explicit and not in declared order, so sorting or comparing
    /// by number gives Draft 0, Shared 1, Normal 2, Copied 3, Final 9.
    /// </summary>
    public enum AgendaItemMode : byte {
        [Description("Draft - Private")]
        Draft = 0,

        [Description("Draft - Shared")]
        Shared = 1,

        [Description("Final")]
        Final = 9,

        [Description("Normal")]
        Normal = 2,

        // A copy left behind when an agenda item was moved to another meeting.
        [Description("Copied")]
        Copied = 3
    }
    public enum MeetingComponentType {
        Agenda, Minutes
    }
    public interface IAgendaTemplateService {
        List<string> GetTemplateDirectories();
    }
}
