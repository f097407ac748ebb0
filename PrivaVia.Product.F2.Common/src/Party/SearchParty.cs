/*
 * Lightweight party model used as an autocompleter entry and as a collection view item. It can be
 * built from another SearchParty, from an EsdhParty or from raw values. Its out-of-office data is
 * evaluated by OutOfOfficeHelper. SetSuggestionProperties fills the non-serialized suggestion
 * fields, and CleanInstance clears the ids. Equality compares the data fields plus the
 * IsUndefined, IsMyUnit and IsMe flags, while the identifier is the DocId alone.
 */
using PrivaVia.F2.CSearch.Common;
using PrivaVia.Modelling;
using PrivaVia.Utility;
using System;

namespace PrivaVia.Product.F2.Common.Party
{
    [Serializable]
    public class SearchParty : GenericBase, ICollectionViewItemIdentifier, IEquatable<SearchParty>, IAutocompleterModel
    {
        /// <summary>
        /// Usage count and last use of a suggestion; they are marked NonSerialized, so they are
        /// lost when the object is serialized, and they are not compared in Equals.
        /// </summary>
        [NonSerialized]
        public int SuggestionTimesUsed = 0;
        [NonSerialized]
        public DateTime? SuggestionLastTimeUsed = null;
        /// <summary>
        /// Local state flags that are not serialized; IsUndefined, IsMyUnit and IsMe still take
        /// part in Equals.
        /// </summary>
        [NonSerialized]
        public bool IsUndefined;

        [NonSerialized]
        public bool IsMyUnit;

        [NonSerialized]
        public bool IsMe;

        /// <summary>
        /// Set only by SetSuggestionProperties and not part of Equals.
        /// </summary>
        [NonSerialized]
        public bool IsSuggestion;

        public int? DocId { get; set; }
        /// <summary>
        /// A party counts as a user exactly when it has a membership id.
        /// </summary>
        public bool IsUser => MembershipId.HasValue;
        public long? Id { get; set; }
        public int? MembershipId { get; set; }
        public string DisplayTitle { get; set; }
        public string Name { get; set; }
        public string EMail { get; set; }
        public bool IsDistributionList { get; set; }
        public bool ProtectedAddress { get; set; }
        public string CPRStatusCode { get; set; }
        public string OutOfOfficeMessage { get; set; }
        public bool OutOfOfficeEnabled { get; set; }
        public DateTime? OutOfOfficeStartDate { get; set; }
        public DateTime? OutOfOfficeEndDate { get; set; }

        /// <summary>
        /// Example: enabled, start on day 1, end on day 3, and now on day 2 gives true. A missing
        /// start or end leaves that side of the range open, and disabled always gives false.
        /// </summary>
        public bool IsOutOfOffice(DateTime serverTimeNow) =>
            OutOfOfficeHelper.IsOutOfOffice(OutOfOfficeEnabled, OutOfOfficeStartDate, OutOfOfficeEndDate, serverTimeNow);

        /// <summary>
        /// The return date is the end date plus one day, added through SafeAdd; with no end date it
        /// is null.
        /// </summary>
        public DateTime? OutOfOfficeReturnDate => OutOfOfficeEndDate.HasValue ? OutOfOfficeEndDate.SafeAdd(TimeSpan.FromDays(1)) : null;
        public bool Active { get; set; }

        public bool Online { get; set; }
        public bool LimittedAccess { get; set; }
        public string Initials { get; set; }

        /// <summary>
        /// Copies IsUndefined but not IsMyUnit, IsMe or the suggestion fields, so a copy does not
        /// Equal its source when IsMyUnit or IsMe is set.
        /// </summary>
        public SearchParty(SearchParty searchParty)
        {
            DocId = searchParty.DocId;
            Id = searchParty.Id;
            MembershipId = searchParty.MembershipId;
            DisplayTitle = searchParty.DisplayTitle;
            Name = searchParty.Name;
            Initials = searchParty.Initials;
            EMail = searchParty.EMail;
            IsDistributionList = searchParty.IsDistributionList;
            ProtectedAddress = searchParty.ProtectedAddress;
            CPRStatusCode = searchParty.CPRStatusCode;
            OutOfOfficeEnabled = searchParty.OutOfOfficeEnabled;
            OutOfOfficeMessage = searchParty.OutOfOfficeMessage;
            OutOfOfficeStartDate = searchParty.OutOfOfficeStartDate;
            OutOfOfficeEndDate = searchParty.OutOfOfficeEndDate;
            Active = searchParty.Active;
            Online = searchParty.Online;
            IsUndefined = searchParty.IsUndefined;
            LimittedAccess = searchParty.LimittedAccess;
        }

        /// <summary>
        /// Online stays false, LimittedAccess is true when the party has an
        /// AccessRestrictedToUnitId, and Active comes from PartyActive.
        /// </summary>
        public SearchParty(EsdhParty esdhParty)
        {
            DocId = esdhParty.DocId;
            Id = esdhParty.Id;
            MembershipId = esdhParty.MembershipId;
            DisplayTitle = esdhParty.DisplayTitle;
            Name = esdhParty.Name;
            Initials = esdhParty.Initials;
            EMail = esdhParty.EMail;
            IsDistributionList = esdhParty.IsDistributionList;
            ProtectedAddress = esdhParty.ProtectedAddress;
            CPRStatusCode = esdhParty.CPRStatusCode;
            OutOfOfficeEnabled = esdhParty.OutOfOfficeEnabled;
            OutOfOfficeMessage = esdhParty.OutOfOfficeMessage;
            OutOfOfficeStartDate = esdhParty.OutOfOfficeStartDate;
            OutOfOfficeEndDate = esdhParty.OutOfOfficeEndDate;
            Active = esdhParty.PartyActive;
            LimittedAccess = esdhParty.AccessRestrictedToUnitId.HasValue;
        }

        public SearchParty()
        {
        }

        /// <summary>
        /// Online and LimittedAccess default to false when they are omitted.
        /// </summary>
        public SearchParty(int? docId, long? id, int? membershipId, string displayTitle, string name, string initials, string email,
            bool isDistributionList, bool protectedAddress, string cprStatusCode, bool outOfOfficeEnabled, string outOfOfficeMessage,
            DateTime? outOfOfficeStartDate, DateTime? outOfOfficeEndDate, bool active, bool online = false,bool limittedAccess = false)
        {
            Id = id;
            DocId = docId;
            MembershipId = membershipId;
            DisplayTitle = displayTitle;
            Name = name;
            Initials = initials;
            EMail = email;
            IsDistributionList = isDistributionList;
            ProtectedAddress = protectedAddress;
            CPRStatusCode = cprStatusCode;
            OutOfOfficeMessage = outOfOfficeMessage;
            OutOfOfficeEnabled = outOfOfficeEnabled;
            OutOfOfficeStartDate = outOfOfficeStartDate;
            OutOfOfficeEndDate = outOfOfficeEndDate;
            Active = active;
            Online = online;
            LimittedAccess = limittedAccess;
        }

        #region ICollectionViewItemIdentifier

        /// <summary>
        /// The identifier is the DocId, or 0 when DocId is null, so all parties without a DocId
        /// share one identifier.
        /// </summary>
        public int GetIdentifier() => DocId.GetValueOrDefault();

        /// <summary>
        /// Only another SearchParty can compare equal; other types and null return false.
        /// </summary>
        public bool AreEqual(ICollectionViewItemIdentifier obj)
        {
            var item = obj as SearchParty;

            return item != null && Equals(item);
        }

        #endregion ICollectionViewItemIdentifier

        #region IEquatable<SearchParty>

        /// <summary>
        /// other must not be null, since its members are read directly; AreEqual checks for null
        /// before calling. Online, Initials and the suggestion fields are not compared.
        /// </summary>
        public bool Equals(SearchParty other)
        {
            return
                DocId == other.DocId &&
                Id == other.Id &&
                IsUser == other.IsUser &&
                MembershipId == other.MembershipId &&
                DisplayTitle == other.DisplayTitle &&
                Name == other.Name &&
                EMail == other.EMail &&
                IsDistributionList == other.IsDistributionList &&
                ProtectedAddress == other.ProtectedAddress &&
                CPRStatusCode == other.CPRStatusCode &&

                OutOfOfficeMessage == other.OutOfOfficeMessage &&
                OutOfOfficeEnabled == other.OutOfOfficeEnabled &&
                OutOfOfficeStartDate == other.OutOfOfficeStartDate &&
                OutOfOfficeEndDate == other.OutOfOfficeEndDate &&

                Active == other.Active &&
                LimittedAccess == other.LimittedAccess &&
                IsUndefined == other.IsUndefined &&
                IsMyUnit == other.IsMyUnit &&
                IsMe == other.IsMe;
        }

        #endregion IEquatable<SearchParty>

        /// <summary>
        /// Copies the usage statistics from the given suggestion and marks this party as a
        /// suggestion; all other fields stay unchanged.
        /// </summary>
        public void SetSuggestionProperties(SearchParty suggestionParty)
        {
            IsSuggestion = true;
            SuggestionTimesUsed = suggestionParty.SuggestionTimesUsed;
            SuggestionLastTimeUsed = suggestionParty.SuggestionLastTimeUsed;
        }

        /// <summary>
        /// Clears only the three ids; name, e-mail and flags remain, and GetIdentifier then returns
        /// 0.
        /// </summary>
        public void CleanInstance()
        {
            Id = null;
            DocId = null;
            MembershipId = null;
        }

        /// <summary>
        /// Text used for searching: the e-mail when it has non-whitespace content, otherwise the
        /// name.
        /// </summary>
        public string SearchText => string.IsNullOrWhiteSpace(EMail) ? Name : EMail;
    }
}
