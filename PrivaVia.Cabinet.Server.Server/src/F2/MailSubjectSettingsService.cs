using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;

namespace PrivaVia.Cabinet.Server.Server
{
    /// <summary>
    /// The mail subject settings of an authority (MailSubjectSettings rows). FormatString is the
    /// suffix put after a sent dossier's subject, with {IdNr} for the dossier's number and
    /// {CaseNr} for its case's number, e.g. " (Id nr.: {IdNr})". An imported mail whose subject
    /// ends in that suffix is matched back to the dossier (and case) it answers.
    /// </summary>
    public class MailSubjectSettingsService
    {
        public const string IdNrTag = "{IdNr}";
        public const string CaseNrTag = "{CaseNr}";

        private readonly GenericHandler<MailSubjectSettings> handler = new GenericHandler<MailSubjectSettings>();
        private readonly EsdhUserInfo userInfo;

        public MailSubjectSettingsService() : this(ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo)
        {
        }

        public MailSubjectSettingsService(EsdhUserInfo userInfo)
        {
            this.userInfo = userInfo;
        }

        /// <summary> What a subject matched: the dossier's number, its case's number and what the import does with them. </summary>
        public class MatchResult
        {
            public bool Success { get; set; }
            public long? DocumentNumber { get; set; }
            public string F2CaseNumber { get; set; }
            public bool MarkAsReply { get; set; }
            public bool AssignToCase { get; set; }
            public string StrippedSubject { get; set; }
        }

        /// <summary> The authority's settings; an authority without a row matches nothing. </summary>
        public MailSubjectSettings GetSettingsForAuthority(int authorityId) =>
            handler.Read("AuthorityId = @authorityId", new Dictionary<string, object> { ["@authorityId"] = authorityId }).FirstOrDefault()
            ?? new MailSubjectSettings { AuthorityId = authorityId, FormatString = "" };

        public MailSubjectSettings GetSettingsForCurrentAuthority() => GetSettingsForAuthority(userInfo.AuthorityId ?? 0);

        public void SaveSettings(int authorityId, string formatString, bool useSubjectMatching, bool markAsReplyOnImport, bool assignToCaseOnImport)
        {
            var settings = handler.Read("AuthorityId = @authorityId", new Dictionary<string, object> { ["@authorityId"] = authorityId }).FirstOrDefault();
            var isNew = settings == null;
            settings = settings ?? new MailSubjectSettings { AuthorityId = authorityId };
            settings.FormatString = formatString;
            settings.UseSubjectMatching = useSubjectMatching;
            settings.MarkAsReplyOnImport = markAsReplyOnImport;
            settings.AssignToCaseOnImport = assignToCaseOnImport;
            if (isNew)
                handler.Create(settings);
            else
                handler.Update(settings);
        }

        /// <summary> The suffix of the current authority's format for the dossier. </summary>
        public string BuildMailSubjectSuffix(F2Dossier dossier) =>
            (GetSettingsForCurrentAuthority().FormatString ?? "")
                .Replace(IdNrTag, dossier.DocumentNumber.ToString())
                .Replace(CaseNrTag, dossier.F2CaseNumber ?? "");

        /// <summary>
        /// Matches the subject against the authority's suffix. The last occurrence counts, so a
        /// reply to a reply finds the newest dossier; the stripped subject is the subject without it.
        /// </summary>
        public MatchResult MatchSubjectString(string subject, int authorityId)
        {
            var settings = GetSettingsForAuthority(authorityId);
            if (string.IsNullOrEmpty(subject) || string.IsNullOrWhiteSpace(settings.FormatString) || !settings.FormatString.Contains(IdNrTag))
                return new MatchResult { StrippedSubject = subject };
            var pattern = Regex.Escape(settings.FormatString.Trim())
                .Replace(Regex.Escape(IdNrTag), @"(?<id>\d+)")
                .Replace(Regex.Escape(CaseNrTag), @"(?<case>\S+)");
            var match = Regex.Matches(subject, pattern, RegexOptions.IgnoreCase).Cast<Match>().LastOrDefault();
            if (match == null)
                return new MatchResult { StrippedSubject = subject };
            return new MatchResult
            {
                Success = true,
                DocumentNumber = long.Parse(match.Groups["id"].Value),
                F2CaseNumber = match.Groups["case"].Success ? match.Groups["case"].Value : null,
                MarkAsReply = settings.MarkAsReplyOnImport,
                AssignToCase = settings.AssignToCaseOnImport,
                StrippedSubject = subject.Remove(match.Index, match.Length).Trim(),
            };
        }
    }
}
