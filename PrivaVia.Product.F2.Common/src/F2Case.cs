using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Cases;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Represents case data
    /// </summary>
    [Serializable()]
    [PrivaVia.Database.Generic.Relation("F2Case", BaseTypeRelationColumn = "nodeId")]
    public class F2Case : CaseBase, ICaseType
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        /// <summary>
        ///       Holds the case number, which is unique.
        /// </summary>
        public System.String F2CaseNumber
        {
            get; set;
        }

        /// <summary>
        /// The next number that will be assigned a dossier created on this case
        /// </summary>
        [NonUIProperty]
        public int NextF2DossierNumber
        {
            get; set;
        }

        /// <summary>
        /// please see documentation on backup export...
        /// </summary>
        [NonUIProperty]
        public System.Nullable<long> ProgressCodeId
        {
            get; set;
        }

        /// <summary>
        /// Reference object
        /// </summary>
        [NonUIProperty]
        [Mapping(Field.ObjectRelation, Alias = "pc", JoinAttributes = new string[] { "id", "ProgressCodeId" })]
        public PrivaVia.Product.F2.Common.ProgressCodes.ProgressCode ProgressCode
        {
            get; set;
        }

        /// <summary>
        /// Used internally by the <see cref="F2BackupExport" />.
        /// </summary>
        [NonUIProperty]
        public System.Nullable<int> JournalPlanCode
        {
            get; set;
        }

        [Mapping(Field.Derived, IgnoreForUpdate = true
            , Sql = @"select Title from enumtypeitems where Id = F2Case.JournalPlanCode")]
        public System.String JournalPlan
        {
            get; set;
        }

        /// <summary>
        /// In the XML serialiaztion, this property is ignored and the data is loaded
        /// from the extensionData columns instead.
        /// In the CSV exports, both ActionCodeName and ActionCodes
        /// are used... this is handled by the F2ObjectExportAgent.
        /// [2010-06-10]
        /// </summary>
        /// <remarks>
        /// This is the semicolon separated list of all selected action codes.
        /// </remarks>
        public System.String ActionCodeNames
        {
            get; set;
        }

        /// <summary>
        /// Döman code.
        /// This is handled by the ExtensionDataTypes [11-06-2009]
        /// </summary>
        [NonUIProperty]
        public System.Nullable<int> DisposalCode
        {
            get; set;
        }

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"select Title from enumtypeitems where Id = F2Case.DisposalCode")]
        public System.String DisposalCodeName
        {
            get; set;
        }

        public System.String Keywords { get; set; }

        public System.Nullable<System.DateTime> Deadline { get; set; }

        public System.String PreviousCaseNumber { get; set; }

        public System.String CprCvrNumber { get; set; }

        public System.String ExternalId { get; set; }

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"responsibleUnitParty.Name")]
        public System.String ResponsibleUnit { get; set; }

        /// <summary>
        /// Display property linked to GridView columns for 'ResponsibleUnit' and 'CaseWorker'
        /// - please note that this is computed property (during query) and
        /// can not be updated through a grid directly.
        /// 
        /// This is used to combine the two grid columns into one in a portrait folder view.
        /// </summary>
        [NonUIProperty]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"caseWorkerParty.Name")]
        public System.String CaseWorker { get; set; }

        /// <summary>
        /// Document access type 
        /// </summary>
        [NonUIProperty]
        public System.Nullable<int> DocumentAccessType
        {
            get; set;
        }

        /// <summary>
        /// Calculated property
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "isnull(caseWorkerParty.Name, responsibleUnitParty.Name)")]
        public String ResponsibleName { get; set; }

        #region auto populated from db by generator
        /// <summary>
        /// Auto populated property based on database
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "esd.Bool1")]
        public System.Nullable<System.Boolean> ExtensionDataBool1 { get; set; }

        /// <summary>
        /// Auto populated property based on database
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "esd.Bool2")]
        public System.Nullable<System.Boolean> ExtensionDataBool2 { get; set; }

        /// <summary>
        /// Auto populated property based on database
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "esd.Bool3")]
        public System.Nullable<System.Boolean> ExtensionDataBool3 { get; set; }

        /// <summary>
        /// Auto populated property based on database
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "esd.Bool4")]
        public System.Nullable<System.Boolean> ExtensionDataBool4 { get; set; }

        /// <summary>
        /// Auto populated property based on database
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "esd.Bool5")]
        public System.Nullable<System.Boolean> ExtensionDataBool5 { get; set; }

        /// <summary>
        /// Auto populated property based on database
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "esd.Int1")]
        public System.Nullable<System.Int32> ExtensionDataInt1 { get; set; }

        /// <summary>
        /// Auto populated property based on database
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "esd.Int2")]
        public System.Nullable<System.Int32> ExtensionDataInt2 { get; set; }

        /// <summary>
        /// Auto populated property based on database
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "esd.Int3")]
        public System.Nullable<System.Int32> ExtensionDataInt3 { get; set; }

        /// <summary>
        /// Auto populated property based on database
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "esd.Int4")]
        public System.Nullable<System.Int32> ExtensionDataInt4 { get; set; }

        /// <summary>
        /// Auto populated property based on database
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "esd.Int5")]
        public System.Nullable<System.Int32> ExtensionDataInt5 { get; set; }

        /// <summary>
        /// Auto populated property based on database
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "esd.Text1")]
        public System.String ExtensionDataText1 { get; set; }

        /// <summary>
        /// Auto populated property based on database
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "esd.Text2")]
        public System.String ExtensionDataText2 { get; set; }

        /// <summary>
        /// Auto populated property based on database
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "esd.Text3")]
        public System.String ExtensionDataText3 { get; set; }

        /// <summary>
        /// Auto populated property based on database
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "esd.Text4")]
        public System.String ExtensionDataText4 { get; set; }

        /// <summary>
        /// Auto populated property based on database
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "esd.Text5")]
        public System.String ExtensionDataText5 { get; set; }

        /// <summary>
        /// Auto populated property based on database
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "esd.Text6")]
        public System.String ExtensionDataText6 { get; set; }

        /// <summary>
        /// Auto populated property based on database
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "esd.Text7")]
        public System.String ExtensionDataText7 { get; set; }

        /// <summary>
        /// Auto populated property based on database
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "esd.Text8")]
        public System.String ExtensionDataText8 { get; set; }

        /// <summary>
        /// Auto populated property based on database
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "esd.Text9")]
        public System.String ExtensionDataText9 { get; set; }

        /// <summary>
        /// Auto populated property based on database
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "esd.Text10")]
        public System.String ExtensionDataText10 { get; set; }

        /// <summary>
        /// Auto populated property based on database
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "esd.DateTime1")]
        public System.Nullable<System.DateTime> ExtensionDataDateTime1 { get; set; }

        /// <summary>
        /// Auto populated property based on database
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "esd.DateTime2")]
        public System.Nullable<System.DateTime> ExtensionDataDateTime2 { get; set; }

        /// <summary>
        /// Auto populated property based on database
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "esd.DateTime3")]
        public System.Nullable<System.DateTime> ExtensionDataDateTime3 { get; set; }

        /// <summary>
        /// Auto populated property based on database
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "esd.DateTime4")]
        public System.Nullable<System.DateTime> ExtensionDataDateTime4 { get; set; }

        /// <summary>
        /// Auto populated property based on database
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "esd.DateTime5")]
        public System.Nullable<System.DateTime> ExtensionDataDateTime5 { get; set; }
        #endregion

        /// <summary>
        /// <para>
        /// Deprecated; consider using the case's searchValues instead.
        /// Holds a list of search templates applied to this case.
        /// This is the inverse part of the F2Case <-> SearchTemplateSearchValue relationship and is described
        /// as a column on the entities table, like scenes are described as a column on the scene table.
        /// </para>
        /// </summary>
        [Mapping(Field.Simple)]
        public System.Collections.Generic.List<PrivaVia.Product.F2.Common.SearchTemplates.DTOs.SearchTemplateSearchValue>
            SearchTemplateValues
        { get; set; }

        [Mapping(Field.Derived, Sql = "ISNULL((select top 1 Write from dbo.AccessRights(F2Case.NodeId, @Staffid)), 0)")]
        [NonUIProperty()]
        public bool UserHasWriteAccessRights { get; set; }

        /// <summary>
        /// Computed on read and never loaded from the database. It requires both the access-rights
        /// flag and the node-party check. The shared setting DisableCanEditCaseResponsibleCheck can
        /// bypass only the node-party half, never the access-rights half.
        /// </summary>
        [Mapping(Field.Simple)]
        [NonUIProperty()]
        public bool UserHasWriteAccess
        {
            get
            {
                return UserHasWriteAccessRights && (UserHasNodePartyWriteAccess || ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>().DisableCanEditCaseResponsibleCheck);
            }
        }

        [Mapping(Field.Derived, Sql = @"ISNULL(
(select top 1 1 hasWriteAccess 
   from membership 
   join trustcode on trustcode.trustcode = membership.trustcode and trustcategory in ('job', 'readwriteaccess', 'teammember')
  where membership.StaffId = @staffid and endDate > getDate()
    and orgId in (select docid from nodeparty where partytype in (0,1) and active = 1 and nodeid = F2Case.nodeid)
union
select top 1 1 hasWriteAccess 
  from [user] 
 where StaffId = @staffid
   and exists (select 1 from nodeparty where partytype in (13,26) and active = 1 and nodeparty.docId = @userDocId and nodeid = F2Case.nodeid)
union
select 1 hasWriteAccess 
 where not exists (select 1 from nodeparty where nodeparty.nodeId = F2Case.nodeid and partytype = 1 and active = 1)
union
select 1 hasWriteAccess
  where @staffId = 0),0)")]
		[NonUIProperty()]
		public bool UserHasNodePartyWriteAccess { get; set; }

        #region Chat/notes related

        /// <summary>
        /// the chat message field of the last seen/unseen note to the user (from F2Chat, if any).
        /// </summary>
        [NonUIProperty()]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "LastNote.ChatText")]
        public System.String NoteMessageForMe { get; set; }

        [NonUIProperty()]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "LastNote.ChatSeen")]
        public System.Nullable<bool> LastNoteSeen { get; set; }

        /// <summary>
        /// A missing LastNoteSeen (no note) counts as nothing new. Only an explicit false marks a
        /// new note.
        /// </summary>
        [NonUIProperty()]
        [Mapping(Field.Simple)]
        public bool HasNewNoteMessageForMe => LastNoteSeen.HasValue ? !LastNoteSeen.Value : false;

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "LastNote.ChatType")]
        [NonUIProperty()]
        public System.Nullable<F2Chat.F2ChatTypes> LastNoteType
        {
            get; set;
        }

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "LastNote.TimeStamp")]
        [NonUIProperty()]
        public System.Nullable<System.DateTime> LastNoteEntryDateTime
        {
            get; set;
        }

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "LastNote.ChatEntryCreator")]
        [NonUIProperty()]
        public System.String LastNoteEntryUserName
        {
            get; set;
        }
        #endregion

        #region Case relations (referred by/to extra case)

        /// <summary>
        /// A relation counts only when the user has read access to the case at the other end,
        /// checked in both directions of RelatedCase. Relations to cases the user cannot read are
        /// hidden.
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"select 1 where exists (select * from RelatedCase where (CaseNodeId = F2Case.NodeId and exists (select top 1 Write from dbo.AccessRights(RelatedCaseNodeId, @Staffid) where [Read] = 1)) or (RelatedCaseNodeId = F2Case.NodeId and exists (select top 1 Write from dbo.AccessRights(CaseNodeId, @Staffid) where [Read] = 1)))")]
        [NonUIProperty()]
        public bool HasCaseRelations { get; set; }
        #endregion

        #region Task guidance/node locks

        [Mapping(Field.Derived, Sql = @"select LockId from NodeLock where NodeId = F2Case.NodeId")]
        [NonUIProperty()]
        public int? NodeLockId { get; set; }

        /// <summary>
        /// Any NodeLock row for this node makes the case locked, whatever the lock id. The edit,
        /// close and reopen checks all refuse a locked case before looking at anything else.
        /// </summary>
        [Mapping(Field.Simple)]
        public bool NodeIsLocked { get { return NodeLockId != null; } }

        [Mapping(Field.Derived, Sql = @"TaskGuide.Title")]
        [NonUIProperty()]
        public string TaskGuideTitle { get; set; }

        [Mapping(Field.Simple)]
        public string TaskGuideTypeName { get { return TaskGuideTitle; } }

        /// <summary>
        /// Null means no task guide was joined in. An empty title still counts as having one.
        /// </summary>
        [Mapping(Field.Simple)]
        public bool HasTaskGuide { get { return TaskGuideTitle != null; } }

        [Mapping(Field.Derived, Sql = @"TaskGuide.TaskGuideKey")]
        [NonUIProperty()]
        public string TaskGuideKey { get; set; }

        [Mapping(Field.Derived, Sql = @"TaskGuide.Localize")]
        [NonUIProperty()]
        public bool TaskGuideLocalize { get; set; }

        [Mapping(Field.Derived, Sql = @"TaskGuide.TabHeaderText")]
        public string TaskGuideTabHeaderText { get; set; }

        /// <summary>
        /// Caches the localized title after the first computed value. If TaskGuideTitle or
        /// TaskGuideKey change after the first read, the cached result stays.
        /// </summary>
        private string _localizedTaskGuideTitle = null;
        [Mapping(Field.Simple)]
        public string LocalizedTaskGuideTitle
        {
            get
            {
                if (_localizedTaskGuideTitle != null)
                    return _localizedTaskGuideTitle;
                else if (!HasTaskGuide)
                    return null;
                // Both a null cache and HasTaskGuide being true must hold to get here, so Localize
                // is never called with a null title.
                _localizedTaskGuideTitle = TaskGuideUtility.Localize(TaskGuideTitle, TaskGuideKey, TaskGuideLocalize);
                return _localizedTaskGuideTitle;
            }
        }
        #endregion

        #region F2-specific metadata

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"select TOP 1 1 from Meeting where F2Case_NodeId = F2Case.NodeId and MeetingType = 0")]
        [NonUIProperty()]
        public bool HasMeeting { get; set; }

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"select TOP 1 1 from BOMCase where NodeId = F2Case.NodeId")]
        [NonUIProperty()]
        public bool HasBOM { get; set; }

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"select TOP 1 1 from Meeting where F2Case_NodeId = F2Case.NodeId and MeetingType = 1")]
        [NonUIProperty()]
        public bool HasF2Manager { get; set; }

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"select TOP 1 1 from PublicDisclosure where Case_NodeId = F2Case.NodeId")]
        [NonUIProperty()]
        public bool HasPublicDisclosure { get; set; }
        #endregion

        /// <summary>
        /// to mark cases that have access restrictions applied on
        /// their user-associated groups (previously used in searched when
        /// searching on published cases - no longer relevant, but still used
        /// to mark the case as restricted).
        /// </summary>
        [Mapping(Field.Simple)]
        public bool HasAccessRestriction { get => !AccessInherit; }

        /// <summary>
        /// List of all supplementary case workers as a semicolon separated name string
        /// </summary>
        [NonUIProperty()]
        public string SupplementaryCaseWorkerNames { get; set; }
        [Mapping(Field.Derived, Sql = "CaseGUID")]
        [NonUIProperty()]
        public Guid CaseGUID { get; set; }

        /// <summary>
        /// Property for fetching the navigation url that is set in the NodeNavigationItem table for this case
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"SELECT NavigationUrl from NodeNavigationItem WHERE NodeNavigationItem.NodeId = F2Case.NodeId")]
        public string NavigationUrl { get; set; }

        public F2Case()
        {
        }

        /// <summary>
        /// copy/clone constructor
        /// </summary>
        /// <param name="newCase"></param>
        public F2Case(F2Case newCase)
        {
            // Copies the fields of newCase into this new instance.
            GenericBase.CopyAllUsingIL(this, newCase);
        }

        /// <summary>
        /// Checks whether the input string is a valid (full or partial) case number
        /// </summary>
        /// <param name="inputString">The string to examine</param>
        /// <param name="exactMatch">due to current situation where the same regex is used to check partial matches,
        /// this value should be true when certainty about full case number is needed. If this method should be used to check partial case number input this value should be set to false.</param>
        /// <returns>true if successful</returns>
        public static bool IsValidCaseNumber(string inputString, bool exactMatch = true)
        {
            int year, sequenceNumber;
            return CheckCaseNumber(inputString, out year, out sequenceNumber, exactMatch);
        }

        /// <summary>
        /// Accepts a 4-digit year at the start, followed by an optional dash and digits. " 2008 -12
        /// " normalizes to "2008 - 12", and "2008-" normalizes to "2008 -". The output is left
        /// unchanged on failure or on null or empty input. A new regex is built on every call.
        /// </summary>
        public static bool IsValidPartialCaseNumber(string inputString, out string normalizedPartialNumber)
        {
            normalizedPartialNumber = inputString;
            if (!string.IsNullOrEmpty(inputString))
            {
                // Only the year is anchored with ^ and nothing at the end is, so trailing text
                // after the digits is ignored. The dash is required here, unlike in the
                // full-number check.
                string regexPattern = @"(?<Year>^\d{4})\s*-\s*(?<CaseNumber>\d*)";
                var regex = new System.Text.RegularExpressions.Regex(regexPattern, System.Text.RegularExpressions.RegexOptions.Compiled);
                var match = regex.Match(inputString.Trim());
                if (match.Success)
                {
                    var year = 0;
                    var caseNumber = 0;
                    if(int.TryParse(match.Groups["Year"].Value, out year))
                    {
                        if(match.Groups["CaseNumber"] != null && !string.IsNullOrWhiteSpace(match.Groups["CaseNumber"].Value))
                        {
                            // A sequence of digits too long for an int fails TryParse and rejects
                            // the whole input, even though the regex matched.
                            if(int.TryParse(match.Groups["CaseNumber"].Value, out caseNumber))
                                normalizedPartialNumber = $"{year} - {caseNumber}";
                            else
                                return false;
                        }
                        else
                            normalizedPartialNumber = $"{year} -";
                        return true;
                    }
                    return false;
                }
            }
            return false;                
        }


        /// <summary>
        /// The case number matching patern.
        /// </summary>
        [Mapping(Field.Simple)]
        public static string CaseNumberRegexPattern { get; }

        /// <summary>
        /// The case number matching pattern, but preceded by and followed by a word-boundary-token "\b"
        /// </summary>
        [Mapping(Field.Simple)]
        public static string WordDelimitedCaseNumberRegexPattern { get; }

        /// <summary>
        /// The case number matching pattern, but preceded by a "^" and followed by a "$"
        /// </summary>
        [Mapping(Field.Simple)]
        public static string StringDelimitedCaseNumberRegexPattern { get; }

        /// <summary>
        /// The case number matching regular expression
        /// </summary>
        [Mapping(Field.Simple)]
        static public Regex CaseNumberRegex
        {
            get;
        }

        /// <summary>
        /// The case number matching regular expression, but both preceded by and followed by a word-boundary-token "\b"
        /// </summary>
        [Mapping(Field.Simple)]
        static public Regex WordDelimitedCaseNumberRegex
        {
            get;
        }

        /// <summary>
        /// The case number matching regular expression, but both preceded by a "^" and followed by a "$"
        /// </summary>
        [Mapping(Field.Simple)]
        static public Regex StringDelimitedCaseNumberRegex
        {
            get;
        }

        /// <summary>
        /// Validity is determined and if invalid the original input is returned.
        /// </summary>
        /// <param name="inputString"></param>
        /// <returns></returns>
        public static string NormalizeCaseNumber(string inputString)
        {
            // A valid number is reformatted with parsed ints, so leading zeros are dropped:
            // "2008-007" becomes "2008 - 7".
            int year, sequenceNumber;
            bool valid = CheckCaseNumber(inputString, out year, out sequenceNumber);
            return valid ? string.Format("{0} - {1}", year, sequenceNumber) : inputString;
        }


        /// <summary>
        /// Used to validate case number input.
        /// The input is stored in case number format (starting year space dash space unique sequence number) .
        /// The year can be entered by the user as 2 or 4 digits. 
        /// If 2 digits are entered the the first 2 digits of the full 4digit year are inferred.
        /// The separator '-' between the 2 numbers is optional. 
        /// Spaces are also accepted.
        /// e.g.
        /// 2008-123, 08- 123, 2008 -123, 2008 123 are ALL ACCCEPTED VALID FORMATS.
        /// 2008 -123 and 2008123 [sequence numbers can be more than 3 digits]
        /// valid FORMAT = [YYYY]-[102342342](4 and more digits is also BARELY accepted) OR NON valid = (102342342 - YYYY);
        /// </summary>
        /// <param name="inputString">The string to examine</param>
        /// <remarks>due to that there are "invalid" case numbers in the delivered log, 
        /// change made to the regex to allow for non-unique case numbers
        /// Change exvaluate: from ^ * $ to \b* \b</remarks>
        /// <param name="year">the year component of the case number</param>
        /// <param name="sequenceNumber">The sequence number</param>
        /// <param name="exactMatch">due to current situation where the same regex is used to check partial matches,
        /// this value should be true when certainty about full case number is needed. If this method should be used to check partial case number input this value should be set to false.</param>
        /// <returns>true if match</returns>
        static public bool CheckCaseNumber(string inputString, out int year, out int sequenceNumber, bool exactMatch = true)
        {
            // The out values are zeroed first, so callers always see 0/0 when the result is false.
            year = 0;
            sequenceNumber = 0;
            if (string.IsNullOrEmpty(inputString))
            {
                return false;
            }
            // With exactMatch the whole trimmed string must be the number. Without it, the first
            // year-dash-digits found anywhere in the text is used, for example "ref 2008-12 x"
            // gives 2008 and 12.
            Match match = (exactMatch ? StringDelimitedCaseNumberRegex : CaseNumberRegex).Match(inputString.Trim());
            if (!match.Success)
            {
                return false;
            }

            bool validYear = int.TryParse(match.Groups["Year"].Value, out year);
            // Digits beyond the int range make TryParse fail, so such a number is reported as
            // invalid rather than overflowing.
            bool validCase = int.TryParse(match.Groups["CaseNumber"].Value, out sequenceNumber);

            if (validYear && validCase)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The normalized regex is applied to the F2CaseNumber property
        /// and the year is obtained.
        /// </summary>
        /// <returns></returns>
        public int? ExtractYearFromF2CaseNumber()
        {
            int year;
            int seqNr;
            bool valid = CheckCaseNumber(F2CaseNumber, out year, out seqNr);
            return valid ? year : (int?)null;
        }

        /// <summary>
        /// The normalized regex is applied to the F2CaseNumber property
        /// and the sequence number is obtained.
        /// </summary>
        /// <returns></returns>
        public int? ExtractSequenceNumberFromF2CaseNumber()
        {
            int year;
            int seqNr;
            bool valid = CheckCaseNumber(F2CaseNumber, out year, out seqNr);
            return valid ? seqNr : (int?)null;
        }

        /// <summary>
        /// Sets the keywords display title.
        /// </summary>
        /// <param name="keywords">The keywords.</param>
        public void SetKeywordsDisplayTitle(IEnumerable<KeyWord> keywords)
        {
            // Duplicate display titles are removed. A null list gives null rather than an empty
            // string.
            Keywords = keywords == null ? null : PrivaVia.StringUtility.Utility.Join("; ", keywords.Select(k => k.DisplayTitle).Distinct());
        }

        /// <summary>
        /// Sets the action code names -> truncated title from action code item "A02.00.09 Description ....".
        /// </summary>
        /// <param name="actioncodes">The actioncodes.</param>
        public void SetActionCodeNames(IEnumerable<EnumTypeItem> actioncodes)
        {
            ActionCodeNames = actioncodes == null ? null : PrivaVia.StringUtility.Utility.Join("; ", actioncodes.Select(a => a.Title));
        }

        #region checks that can modify a case

        /// <summary>
        /// Checks whether the user is allowed to edit the case 
        /// (dependent on privilege 'CaseMetadataEditor'). 
        /// </summary>
        /// <returns></returns>
        public bool CanEditCaseMetadata()
        {
            var result = CanEditCaseMetadataWithResult();
            return result.Can;
        }

        /// <summary>
        /// Checks whether the case can be edited with the returned result.
        /// </summary>
        /// <returns></returns>
        public CanResult CanEditCaseMetadataWithResult()
        {
            string msg = null;
            bool can = true;
            string reason = null;
            if (NodeIsLocked)
            {
                can = false;
                msg = _("The case is locked.");
                reason = CaseErrorReason.Locked.ExternalId;
            }
            else
            {
                ISharedSettingsService ss = ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>();
                // When the closed semantics setting is None, a closed case stays editable.
                can = Status == CaseStatus.Open || ss.F2CaseClosedSemantics == CaseStatusSemantics.None;
                msg = can ? null : _("The case {0} cannot be changed because it is closed.", F2CaseNumber);
            }

            if (can)
                return CanResult.Success;
            else
                return CanResult.Failure(msg, reason);
        }

        /// <summary>
        /// Determines if the case can be closed by the current user.
        /// </summary>
        /// <returns>True if the case can be closed, otherwise false</returns>
        public bool CanCloseCase()
        {
            var result = CanCloseCaseWithResult();
            return result.Can;
        }

        /// <summary>
        /// Determines if the case can be reopeded by the current user.
        /// </summary>
        /// <returns>True if the case can be reopened, otherwise false</returns>
        public bool CanReopenCase()
        {
            var result = CanReopenCaseWithResult();
            return result.Can;
        }

        /// <summary>
        /// Checks result when closing.
        /// </summary>
        /// <returns></returns>
        public CanResult CanCloseCaseWithResult()
        {
            return CanCloseOrReopen(
                RolePrivilege.PrivilegeTypeType.CaseCloser,
                "The user {0} is not allowed to close cases.\nClosing a case requires the privilege '{1}'.",
                CaseStatus.Closed);
        }

        /// <summary>
        /// Checks result when reopening.
        /// </summary>
        /// <returns></returns>
        public CanResult CanReopenCaseWithResult()
        {
            return CanCloseOrReopen(
                RolePrivilege.PrivilegeTypeType.CaseReopener,
                "The user {0} is not allowed to reopen cases.\nReopening a case requires the privilege '{1}'.",
                CaseStatus.Open);
        }

        private CanResult CanCloseOrReopen(RolePrivilege.PrivilegeTypeType privilegeType, string msg, CaseStatus newStatus)
        {
            string message = null;
            bool can = true;
            string failure = null;
            if (NodeIsLocked)
            {
                can = false;
                message = _("The case is locked.");
                failure = CaseErrorReason.Locked.ExternalId;
            }
            else
            {
                ISharedSettingsService ss = ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>();
                // The privilege check runs only under Full semantics. With None, any user who does
                // not face a lock may close or reopen. newStatus is not consulted.
                if (ss.F2CaseClosedSemantics == CaseStatusSemantics.Full)
                {
                    var userProvider = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
                    // check privileges
                    if (!userProvider.HasPrivilege(privilegeType))
                    {
                        can = false;
                        // The privilege name is localized separately and then inserted into the
                        // localized message.
                        message = _(msg, userProvider.CurrentUserInfo.Username, _(privilegeType.ToString()));
                    }
                }
            }            
            if (can)
                return CanResult.Success;
            else
                return CanResult.Failure(message, failure);
        }
        #endregion
        #region helpers to get case id from a correlationId (v2.0)

        /// <summary>
        /// creates a correlation id based on the node id of the case.
        /// </summary>
        /// <param name="caseNodeId">the id of the node the case is associated with</param>
        /// <returns>The correlation id</returns>
        public static string CreateCorrelationId(long caseNodeId)
        {
            return "Case-" + caseNodeId.ToString();
        }

        /// <summary>
        /// tries to get the node id in the correlation id - if the correlation id is not in the expected
        /// format, -1 is returned.
        /// </summary>
        /// <param name="correlationId">The correlation id</param>
        /// <returns>the node id or -1</returns>
        public static long GetIdFromCorrelationId(string correlationId)
        {
            long result;
            // A missing prefix, a null value or an unparsable number all give -1. The prefix match
            // is case-sensitive, so "case-5" also fails.
            if (correlationId != null && correlationId.StartsWith("Case-") && long.TryParse(correlationId.Substring("Case-".Length), out result))
                return result;
            return -1;
        }
        /// <summary>
        /// gets the case node id from the correlationId... throws FormatException if not found
        /// </summary>
        /// <param name="correlationId">the correlation id</param>
        /// <returns>the node id</returns>
        public static long ReadNodeIdFromCorrelationId(string correlationId)
        {
            // Unlike GetIdFromCorrelationId, this throws on null, empty or malformed input instead
            // of returning -1.
            Condition.Requires(correlationId, "correlationId").IsNotNullOrEmpty();
            if (correlationId.StartsWith("Case-"))
            {
                long nodeId;
                if (long.TryParse(correlationId.Substring("Case-".Length), out nodeId))
                    return nodeId;
            }
            throw new FormatException(_("Could not convert correlation ID '{0}' to a case node ID.",correlationId));
        }


        #endregion

        /// <summary>
        /// Compares node id, last updated, case relations and, when present, the search template values.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            F2Case case2 = obj as F2Case;
            if (case2 == null)
                return false;

            // LastUpdated is part of identity, so the same case loaded before and after an update
            // is not equal.
            bool result =
                NodeId == case2.NodeId &&
                LastUpdated == case2.LastUpdated &&
                HasCaseRelations == case2.HasCaseRelations;

            // The lists are compared element by element on both sides; no list and an empty list
            // count as equal.
            return result && (SearchTemplateValues ?? new List<SearchTemplates.DTOs.SearchTemplateSearchValue>()).SequenceEqual(case2.SearchTemplateValues ?? new List<SearchTemplates.DTOs.SearchTemplateSearchValue>());
        }

        public override int GetHashCode()
        {
            // This follows Equals, but HasCaseRelations is left out of the hash,
            // which is allowed since equal objects still hash alike.
            if (SearchTemplateValues != null && SearchTemplateValues.Count > 0)
                return HashCodeHelper.CalculateHash(NodeId, LastUpdated, SearchTemplateValues);
            return string.Format("{0}_{1}", NodeId, LastUpdated).GetHashCode();
        }

        /// <summary>
        /// Setup regular expressions
        /// </summary>
        static F2Case()
        {
            // The dash is required and the year must have exactly 4 digits. The static Regex
            // properties are built from these patterns, so the patterns must be assigned first.
            CaseNumberRegexPattern = @"(?<Year>\d{4})\s*-\s*(?<CaseNumber>\d+)";
            WordDelimitedCaseNumberRegexPattern = @"\b" + CaseNumberRegexPattern + @"\b";
            StringDelimitedCaseNumberRegexPattern = "^" + CaseNumberRegexPattern + "$";

            CaseNumberRegex = new Regex(CaseNumberRegexPattern);
            WordDelimitedCaseNumberRegex = new Regex(WordDelimitedCaseNumberRegexPattern);            
            StringDelimitedCaseNumberRegex = new Regex(StringDelimitedCaseNumberRegexPattern);
        }

        #region Nested types

        public enum CaseStatusSemantics
        {
            Full,
            None
        }

        #endregion
    }

}
