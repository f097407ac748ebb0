/*
 * Builds the HTML for a meeting's agenda or minutes by merging hashtables of values into header,
 * per-item and footer HTML templates, then converts that HTML to a PDF file and returns the
 * converter's result. CreateMeetingPDF and CreatePartialMinutesPDF are the entry points; the Html
 * and MergeData methods below them build the content in layers. Meeting, forum, current user,
 * closed-item flag and today's date come first, then participant data for the agenda or the
 * minutes, then per-item values. Plain text values are HTML-encoded before merging, while
 * Html-prefixed properties are merged as they are. Templates and the PDF base path come from the
 * template directory of the meeting component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.MeetingOrganizer;
using PrivaVia.Utility;
using PrivaVia.F2;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Pdf.Common;
using PrivaVia.StringUtility;
using PrivaVia;

namespace PrivaVia.Cabinet.Server.Server.MeetingOrganizer
{
    public class AgendaPDFGenerator
    {
        /// <summary>
        /// Resolved from the container on every access, so CurrentUserInfo, used for party lookups
        /// and the user merge data, walks this chain each time it is read.
        /// </summary>
        public ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();

        private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
        private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

        public AgendaPDFGenerator()
        {
        }

        private bool AnyClosedAgendaItems(IEnumerable<AgendaItem> agendaItems)
        {
            // Becomes the "meetinghasclosedagendaitems" merge value; true as soon as one item is
            // Closed, false for an empty sequence.
            return agendaItems.Any(ai => ai.ConfidentialityType == AgendaItemConfidentiality.Closed);
        }

        #region Create Minutes html

        /// <summary>
        /// Header and footer get the same meeting-level data. Items follow the order of
        /// agendaItems, and an item with no matching minutes item is left out of the output
        /// entirely.
        /// </summary>
        private string GetHtmlForMinutesPdf(Meeting meeting, IEnumerable<AgendaItem> agendaItems)
        {
            Hashtable mergeData = PrepareMergeDataForMinutes(meeting, AnyClosedAgendaItems(agendaItems));

            var minutesTemplateDirectory = new AgendaHandler().GetTemplateDirectoryFor(meeting.Minutes);

            string minutesHeaderTemplatePath = AgendaTemplateHandler.GetTemplatePath(AgendaTemplates.MinutesHeader, minutesTemplateDirectory);
            string minutesItemTemplatePath = AgendaTemplateHandler.GetTemplatePath(AgendaTemplates.MinutesItem, minutesTemplateDirectory);
            string minutesFooterTemplatePath = AgendaTemplateHandler.GetTemplatePath(AgendaTemplates.MinutesFooter, minutesTemplateDirectory);

            StringBuilder html = new StringBuilder();
            html.Append(MergeDataWithHTMLTemplate(minutesHeaderTemplatePath, mergeData));

            foreach (AgendaItem item in agendaItems)
            {
                // If several minutes items point at the same agenda item, only the first one found
                // is rendered.
                MinutesItem minutesItem = meeting.Minutes.MinutesItems.Where(m => m.AgendaItemId == item.Id).FirstOrDefault();

                if (minutesItem != null)
                    html.Append(MergeDataWithHTMLTemplate(minutesItemTemplatePath, GetMergeDataForMinutesItem(item, minutesItem)));
            }

            html.Append(MergeDataWithHTMLTemplate(minutesFooterTemplatePath, mergeData));

            string produceMinutesHtml = html.ToString();

            return produceMinutesHtml;
        }

        #endregion Create Minutes html

        #region Create Agenda html

        /// <summary>
        /// Unlike the minutes, every item passed in is rendered once with the item template, in the
        /// order given.
        /// </summary>
        private string GetHtmlForAgendaPdf(Meeting meeting, IEnumerable<AgendaItem> agendaItems)
        {
            Hashtable mergeData = PrepareMergeDataForAgenda(meeting, AnyClosedAgendaItems(agendaItems));

            var agendaTemplateDirectory = new AgendaHandler().GetTemplateDirectoryFor(meeting.Agenda);

            string agendaHeaderTemplatePath = AgendaTemplateHandler.GetTemplatePath(AgendaTemplates.AgendaHeader, agendaTemplateDirectory);
            string agendaItemTemplatePath = AgendaTemplateHandler.GetTemplatePath(AgendaTemplates.AgendaItem, agendaTemplateDirectory);
            string agendaFooterTemplatePath = AgendaTemplateHandler.GetTemplatePath(AgendaTemplates.AgendaFooter, agendaTemplateDirectory);

            StringBuilder html = new StringBuilder();
            html.Append(MergeDataWithHTMLTemplate(agendaHeaderTemplatePath, mergeData));

            foreach (AgendaItem item in agendaItems)
            {
                html.Append(MergeDataWithHTMLTemplate(agendaItemTemplatePath, GetMergeDataForAgendaItem(item)));
            }

            html.Append(MergeDataWithHTMLTemplate(agendaFooterTemplatePath, mergeData));

            return html.ToString();
        }

        #endregion Create Agenda html

        #region Merge Data

        private Hashtable PrepareMergeDataForAgenda(Meeting meeting, bool hasClosedAgendaItems)
        {
            Hashtable mergedHashtable = GetGeneralMeetingMergeData(meeting, hasClosedAgendaItems);

            // Participants are sorted in place before the names are joined, so the merged list
            // follows SortParties' order.
            List<EsdhParty> participants = EsdhPartyHandler.GetMeetingParticipantsForCase(meeting.CaseNodeId, CurrentUserInfo);
            EsdhPartyHandler.SortParties(participants);

            mergedHashtable["agendacomments"] = meeting.Agenda.HtmlComment;
            // Absentees are null here, which is fine because CreateParticipantsString reads them
            // only when excludeCancelled is true; the agenda lists every participant.
            mergedHashtable["agendaparticipants"] = WebUtility.HtmlEncode(CreateParticipantsString(participants, null, false));

            return mergedHashtable;
        }

        /// <summary>
        /// Adds to the general data the comment, the absentee names, the participants who are
        /// present and the signature table. CreateMeetingPDF and CreatePartialMinutesPDF share it.
        /// </summary>
        private Hashtable PrepareMergeDataForMinutes(Meeting meeting, bool hasClosedAgendaItems)
        {
            Hashtable mergedHashtable = GetGeneralMeetingMergeData(meeting, hasClosedAgendaItems);

            List<EsdhParty> participants = EsdhPartyHandler.GetMeetingParticipantsForCase(meeting.CaseNodeId, CurrentUserInfo);
            EsdhPartyHandler.SortParties(participants);

            List<EsdhParty> absentees = EsdhPartyHandler.GetMeetingAbsenteesForCase(meeting.CaseNodeId, CurrentUserInfo);
            EsdhPartyHandler.SortParties(absentees);

            mergedHashtable["minutescomments"] = meeting.Minutes.HtmlComment;
            mergedHashtable["agendacancelledparticipants"] = WebUtility.HtmlEncode(CreateAbsenteesString(absentees));
            // With excludeCancelled true, any participant whose DocId matches an absentee is
            // dropped, so the minutes list only those present.
            mergedHashtable["agendaparticipants"] = WebUtility.HtmlEncode(CreateParticipantsString(participants, absentees, true));
            // The signature table is raw HTML built here, and each name in it is encoded as it is
            // written.
            mergedHashtable["meetingsignaturetable"] = GetHtmlSignatureTable(participants,absentees);

            return mergedHashtable;
        }

        private Hashtable GetGeneralMeetingMergeData(Meeting meeting, bool hasClosedAgendaItems)
        {
            Hashtable mergedHashtable = new Hashtable();
            // The forum is looked up by id on every call; the forum title is read from it below.
            MeetingForum forum = new MeetingForumHandler().Get(meeting.MeetingForumId);

            mergedHashtable = mergedHashtable.Merge(GetMergeDataForMeeting(meeting));
            mergedHashtable = mergedHashtable.Merge(GetMergeDataForMeetingForum(forum));
            mergedHashtable = mergedHashtable.Merge(GetMergeDataForUser(CurrentUserInfo));
            mergedHashtable["meetinghasclosedagendaitems"] = hasClosedAgendaItems;
            // Uses the server's local clock at render time.
            mergedHashtable["todaydate"] = DateTimeHumanizer.ToPDFDate(DateTime.Now);
            return mergedHashtable;
        }


        private Hashtable GetMergeDataForUser(EsdhUserInfo currentUser)
        {
            return new Hashtable
            {
                {"currentusername", currentUser.Username }
            };
        }

        private Hashtable GetMergeDataForMeetingForum(MeetingForum meetingForum)
        {
            return new Hashtable
            {
                { "meetingforumtitle", WebUtility.HtmlEncode(meetingForum.Title) }
            };
        }

        /// <summary>
        /// A null start or end time becomes an empty string, because FormatDateTime returns empty
        /// for a missing value. The plain "meetingtime" fields use AutoDateTime, so a midnight time
        /// shows the date only. The "danish" variants join date and time with " kl. " instead of ",
        /// ".
        /// </summary>
        private Hashtable GetMergeDataForMeeting(Meeting meeting)
        {
            return new Hashtable
            {
                { "meetingtitle", WebUtility.HtmlEncode(meeting.Title) },
                { "meetinglocation", WebUtility.HtmlEncode(meeting.Location) },
                { "meetingdate", WebUtility.HtmlEncode( FormatDateTime(meeting.MeetingTime, AgendaPDFGenerator.DateTimeFormats.DateOnly)) },
                { "meetingtimeofday", WebUtility.HtmlEncode( FormatDateTime(meeting.MeetingTime, AgendaPDFGenerator.DateTimeFormats.TimeOnly)) },
                { "meetingtime", WebUtility.HtmlEncode( FormatDateTime(meeting.MeetingTime)) },
                { "meetingtimedanish", WebUtility.HtmlEncode( FormatDateTime(meeting.MeetingTime, separator: " kl. ")) },
                { "meetingenddate", WebUtility.HtmlEncode( FormatDateTime(meeting.MeetingEndTime, AgendaPDFGenerator.DateTimeFormats.DateOnly)) },
                { "meetingendtimeofday", WebUtility.HtmlEncode( FormatDateTime(meeting.MeetingEndTime, AgendaPDFGenerator.DateTimeFormats.TimeOnly)) },
                { "meetingendtime", WebUtility.HtmlEncode( FormatDateTime(meeting.MeetingEndTime)) },
                { "meetingendtimedanish", WebUtility.HtmlEncode( FormatDateTime(meeting.MeetingEndTime, separator: " kl. ")) },
                { "meetingcasenumber", WebUtility.HtmlEncode( meeting.CaseNumber)}
            };
        }

        /// <summary>
        /// Lays out the present participants two per row, each name above a signature line, as one
        /// or more HTML tables. With no participants at all it returns an empty string. If every
        /// participant is absent it still returns an empty table.
        /// </summary>
        private string GetHtmlSignatureTable(List<EsdhParty> participants, List<EsdhParty> absentees)
        {
            if (participants.Count == 0)
                return string.Empty;

            // A deferred query, enumerated again for each participant checked below.
            var absenteeDocIds = absentees.Select(absentee => absentee.DocId);

            var participantsList =
                participants
                    .Where(participant => !absenteeDocIds.Contains(participant.DocId))
                    .ToList();

            var sb = new StringBuilder();

            // The table-break check tests the index of a row's second cell, which is always odd.
            // So only odd multiples of 17 trigger it: the first table closes after indexes 16 and
            // 17, the next after indexes 50 and 51.
            int participantsPerPage = 17;

            string tableStart = @"<table style=""width:100%;"">";
            string cellstyle = @"style=""border-top: 1px solid black; width: 300px; padding-top: 8px; margin-top: 80px; page-break-inside: avoid;""";
            string rowTwoCells = @"<tr><td><div " + cellstyle + @">{0}</div></td><td><div " + cellstyle + @">{1}</div></td></tr>";
            string rowOneCell = @"<tr><td><div " + cellstyle + @">{0}</div></td></tr>";
            string tableEnd = @"</table>";

            // Largest even number not above the count; 5 participants give a pairCount of 4, and
            // index 4 is left for a single-cell row.
            int pairCount = participantsList.Count - (participantsList.Count % 2);
            // Starts at -1 because the loop increments before use, so the first pass reads index
            // 0.
            int currentCount = -1;
            sb.Append(tableStart);
            while (true)
            {
                currentCount++;
                if (currentCount == pairCount)
                {
                    // Only an odd count reaches this; with 5 participants, index 4 gets a row of
                    // its own before the table is closed.
                    if (pairCount != participantsList.Count)
                    {
                        sb.Append(string.Format(rowOneCell, WebUtility.HtmlEncode(participantsList[currentCount].ToString())));
                    }
                    sb.Append(tableEnd);
                    break;
                }

                // The pre-increment moves currentCount to the second cell of the row. Together
                // with the increment at the top of the loop, each pass consumes two participants.
                sb.Append(string.Format(rowTwoCells, WebUtility.HtmlEncode(participantsList[currentCount].ToString()), WebUtility.HtmlEncode(participantsList[++currentCount].ToString())));
                if (currentCount % participantsPerPage == 0)
                {
                    sb.Append(tableEnd);
                    // A new table is opened only while participants remain after the one just
                    // written.
                    if (currentCount + 1 < participantsList.Count)
                    {
                        sb.Append(tableStart);
                    }
                }
            }

            return sb.ToString();
        }

        private Hashtable GetMergeDataForMinutesItem(AgendaItem agendaItem, MinutesItem minutesItem)
        {
            Hashtable agendaItemData = GetMergeDataForAgendaItem(agendaItem);
            // The conclusion is raw HTML and goes in unencoded, alongside all the agenda item
            // values.
            agendaItemData["agendaitemdecision"] = minutesItem.HtmlConclusion;
            return agendaItemData;
        }

        /// <summary>
        /// Number and description are merged as they are, and the title, enclosures and
        /// spokesperson are encoded. The closed flag is a bool and the confidentiality label is a
        /// translated enum description. Case data is merged in at the end.
        /// </summary>
        private Hashtable GetMergeDataForAgendaItem(AgendaItem item)
        {
            Hashtable baseHomePage = new Hashtable
                                         {
                                             { "agendaitemnumber", item.Number },
                                             { "agendaitemtitle", WebUtility.HtmlEncode(item.Title) },
                                             { "agendaitemdescription", item.HtmlDescription },
                                             { "agendaitemenclosures", WebUtility.HtmlEncode(CreateAgendaItemEnclosureString(item)) },
                                             { "agendaitemspokesperson", CreateSpokespersonStringEncoded(item) },
                                             { "isclosedagendaitem", item.ConfidentialityType == AgendaItemConfidentiality.Closed},
                                             { "agendaitemconfidentialitytype", EnumLocalizer.GetEnumDescription(typeof(AgendaItemConfidentiality), item.ConfidentialityType, translated: true) }
                                         };

            string recommendation = string.Empty;
            // A null or empty recommendation becomes an empty string. Otherwise it is encoded
            // first, so the <br /> tags added afterwards stay markup.
            if (!string.IsNullOrEmpty(item.Recommendation))
                recommendation = AddLineBreaks(WebUtility.HtmlEncode(item.Recommendation));
            baseHomePage["agendaitemrecommendation"] = recommendation;

            Hashtable casesHashtable = GetMergeDataForCases(item);
            return baseHomePage.Merge(casesHashtable);
        }

        private Hashtable GetMergeDataForCases(AgendaItem item)
        {
                // Only dossiers that have a case node id count; each becomes a (title, case
                // number) pair, in bucket order.
                var cases = item.MeetingDossiersBucket.MeetingDossiers
                     .Where(d => d.Dossier.CaseNodeId != null)
                     .Select(d => new Tuple<string,string>(d.Dossier.CaseTitle, d.Dossier.F2CaseNumber))
                     .ToList();

            return new Hashtable
            {
                {
                    "caseNumberList",
                    GetCaseNumberListEncoded(
                        cases.Select(ci => ci.Item2).ToArray())
                },
                {
                    "caselist",
                    GetCaseListEncoded(
                        cases)
                }
            };
                
        }

        private static string GetCaseNumberListEncoded(string[] caseNumbers)
        {
            // The localized "Case No." label is encoded and followed by ": ".
            string headline = WebUtility.HtmlEncode(_("Case No.")) + ": ";
            return StringUtility.Utility.SmartJoin(headline, "<br /><br />", ", ", caseNumbers);
        }

        /// <summary>
        /// One line per case, "Title (number)&lt;br/&gt;", with both parts encoded; an empty list
        /// gives an empty string.
        /// </summary>
        private static string GetCaseListEncoded(List<Tuple<string, string>> cases)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Tuple<string,string> ci in cases)
                sb.AppendFormat("{0} ({1})<br/>", WebUtility.HtmlEncode(ci.Item1), WebUtility.HtmlEncode(ci.Item2));

            return sb.ToString();
        }

        private string AddLineBreaks(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            // Normalising CRLF and lone CR to LF first means one CRLF yields one break, not two.
            // For example, "a\r\nb" becomes "a<br />" + NewLine + "b<br /><br />".
            input = input.Replace("\r\n", "\n");
            input = input.Replace("\r", "\n");
            // The trailing double break is added to every non-empty input.
            return input.Replace("\n", @"<br />" + Environment.NewLine) + "<br /><br />";
        }

        private string CreateSpokespersonStringEncoded(AgendaItem item)
        {
            if (item.SpokespersonNodePartyId.HasValue)
            {
                // The nullable id is cast to int only after HasValue is checked; an unknown party
                // gives an empty string as well.
                EsdhParty spokesPersonNodeParty = EsdhPartyHandler.GetNodeParty((int)item.SpokespersonNodePartyId, CurrentUserInfo);
                if (spokesPersonNodeParty != null)
                {
                    return WebUtility.HtmlEncode(spokesPersonNodeParty.Name);
                }
            }

            return string.Empty;
        }

        private string CreateParticipantsString(List<EsdhParty> participants, List<EsdhParty> absentees, bool excludeCancelled)
        {
            StringBuilder sb = new StringBuilder();
            foreach (EsdhParty participant in participants)
            {
                // Absentees are read only in this branch, so a null list is allowed when
                // excludeCancelled is false.
                if (excludeCancelled)
                {
                    if (absentees.Where(a => a.DocId == participant.DocId).Count() == 0)
                        sb.Append(participant.Name + ", ");
                }
                else
                {
                    sb.Append(participant.Name + ", ");
                }
            }

            // Every name is followed by ", ", and the last two characters are cut; ["A", "B"]
            // gives "A, B". Names are not encoded here, since callers encode the whole result.
            return sb.Length < 2 ? string.Empty : sb.ToString().Substring(0, sb.Length - 2);
        }

        private string CreateAbsenteesString(List<EsdhParty> absentees)
        {
            StringBuilder sb = new StringBuilder();
            foreach (EsdhParty party in absentees)
            {
                sb.Append(party.Name + ", ");
            }

            // Same joining rule as the participants: trailing ", " removed, no absentees gives an
            // empty string.
            return sb.Length < 2 ? string.Empty : sb.ToString().Substring(0, sb.Length - 2);
        }

        private string CreateAgendaItemEnclosureString(AgendaItem item)
        {
            // Titles appear in the order GetAgendaItemDocumentsOrdered returns them.
            var enclosures = new AgendaItemHandler().GetAgendaItemDocumentsOrdered(item);

            StringBuilder sb = new StringBuilder();
            foreach (var enc in enclosures)
            {
                sb.Append(enc.Title + ", ");
            }

            return sb.Length < 2 ? string.Empty : sb.ToString().Substring(0, sb.Length - 2);
        }

        #endregion

        #region Generate Pdf from Html and Download

        /// <summary>
        /// Writes the agenda or the minutes of the meeting, with the given items, to a temporary
        /// PDF file and returns its path.
        /// </summary>
        public string CreateMeetingPDF(Meeting meeting, IEnumerable<AgendaItem> agendaItems, Product.F2.Common.F2Manager.PdfType pdfType)
        {
            // Any pdfType other than minutesPdf produces the agenda.
            var minutes = pdfType == Product.F2.Common.F2Manager.PdfType.minutesPdf;
            var html = minutes ? GetHtmlForMinutesPdf(meeting, agendaItems) : GetHtmlForAgendaPdf(meeting, agendaItems);
            // The cast gives both branches of the conditional a common type. The directory matches
            // the one the chosen Html method loaded its templates from.
            var templateDirectory = new AgendaHandler().GetTemplateDirectoryFor(minutes ? (MeetingComponent)meeting.Minutes : meeting.Agenda);
            return ConvertHTMLToPdf(html, templateDirectory);
        }

        /// <summary>
        /// Renders the PartialMinutes template for a single item, reloading the agenda and meeting
        /// from the item's AgendaId with minutes and dossiers loaded. The template directory comes
        /// from the agenda, not the minutes.
        /// </summary>
        public string CreatePartialMinutesPDF(AgendaItem item)
        {
            StringBuilder html = new StringBuilder();

            AgendaHandler agendaHandler = new AgendaHandler();
            Agenda agenda = agendaHandler.Get(item.AgendaId);
            Meeting meeting = new MeetingHandler().GetMeeting(agenda.MeetingId);
            meeting = new MeetingHandler().LoadAdditionalMeetingData(meeting, new MeetingIncludeArguments
            {
                LoadMinutes = true,
                LoadMeetingDossiersBucket = true
            });
            meeting.Agenda = agenda;

            // All items of the agenda are fetched only to compute the closed-items flag, so it
            // reflects the whole agenda, not just this item.
            List<AgendaItem> agendaItems = new AgendaItemHandler().GetAgendaItemsForAgenda(item.AgendaId);
            var templateDirectory = agendaHandler.GetTemplateDirectoryFor(agenda);
            string minutesTemplate = AgendaTemplateHandler.GetTemplatePath(AgendaTemplates.PartialMinutes, templateDirectory);

            Hashtable mergeData = PrepareMergeDataForMinutes(meeting, this.AnyClosedAgendaItems(agendaItems));
            MinutesItem minutesItem = meeting.Minutes.MinutesItems.Where(m => m.AgendaItemId == item.Id).FirstOrDefault();

            // Without a minutes item for this item, the template receives only the meeting-level
            // data.
            if (minutesItem != null)
                mergeData = mergeData.Merge(GetMergeDataForMinutesItem(item, minutesItem));

            html.Append(MergeDataWithHTMLTemplate(minutesTemplate, mergeData));

            string result = ConvertHTMLToPdf(html.ToString(), templateDirectory);

            return result;
        }
        
        #endregion Generate Pdf from Html

        #region Merge Data With Template
        private string MergeDataWithHTMLTemplate(string templatePath, Hashtable mergeData)
        {
            string templateHtml = F2HtmlTemplateHandler.GetTemplate(templatePath);
            // The template is read from disk on each call; the header and footer are read
            // separately even though they share merge data.
            return TextMerge.Merge(templateHtml, mergeData, false, false, true, null, null, false);
        }
        #endregion Merge Data With Template

        private string ConvertHTMLToPdf(string html, string templatePath)
        {
            var converter = HtmlToPdfConverter.CreateConverterInstance();
            // The template directory is combined with the base template directory and passed to
            // the converter as the base for the HTML.
            string baseUrl = Path.Combine(AgendaTemplateHandler.GetTemplateBaseDirectory(), templatePath);
            var result = HtmlToPdfConverter.ConvertHtmlToPdfFile(html, baseUrl);
            return result;
        }

        #region Helper Methods

        /// <summary>
        /// AutoDateTime is never formatted directly; FormatDateTime turns it into DateTime or
        /// DateOnly first.
        /// </summary>
        private enum DateTimeFormats
        {
            DateOnly,
            TimeOnly,
            DateTime,
            AutoDateTime
        }

        /// <summary>
        /// Uses the current culture's short date and time patterns. AutoDateTime picks DateTime
        /// when the hour or minute is non-zero (14:30 gives date, separator, time) and DateOnly at
        /// exactly midnight. Seconds are ignored. Only a value outside the enum reaches the
        /// exception.
        /// </summary>
        private static string FormatDateTime(DateTime? dateTime, DateTimeFormats format = DateTimeFormats.AutoDateTime, string separator = ", ")
        {
            if (!dateTime.HasValue)
                return string.Empty;

            DateTime timestamp = dateTime.Value;

            if (format == DateTimeFormats.AutoDateTime)
            {
                format = timestamp.Hour != 0 || timestamp.Minute != 0 ? DateTimeFormats.DateTime : DateTimeFormats.DateOnly;
            }

            switch (format)
            {
                case DateTimeFormats.DateOnly:
                    return timestamp.ToShortDateString();
                case DateTimeFormats.TimeOnly:
                    return timestamp.ToShortTimeString();
                case DateTimeFormats.DateTime:
                    return timestamp.ToShortDateString() + separator + timestamp.ToShortTimeString();
                default:
                    throw new ApplicationException();
            }
        }

        /// <summary>
        /// Localization delegate used through _(...), as in the "Case No." label.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        #endregion Helpers
    }
}
