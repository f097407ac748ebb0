using System;
using System.Text.RegularExpressions;

namespace PrivaVia.Product.F2.Common.EnumType
{
    /// <summary>
    /// Used to restrict search for a given type of enum types (e.g. decision codes, authority codes etc)
    /// </summary>
    public class EnumSearchArguments
    {
        public enum SortOrderType
        {
            Priority,
            RankThenSortKeyThenTitle,
            RankThenTitle
        }

        /// <summary>
        /// Flag values combine bitwise. For example, Title | HelpText is 3 and All is 7.
        /// </summary>
        [Flags]
        public enum ContainsContextType
        {
            None = 0,
            Title = 1 << 0,
            HelpText = 1 << 1,
            KeywordIndexText = 1 << 2,

            All = Title | HelpText | KeywordIndexText
        }

        /// <summary>
        /// Should be one of the values in EnumTypeItem.EnumTypes, this is how we find out which parents are allowed etc.
        /// </summary>
        public string                TypeId { get; set; }

        /// <summary>
        /// Optional: match against Ids of enum types. Should not be null, only allow actual results or empty results
        /// </summary>
        public int[]                 Ids { get; set; }

        /// <summary>
        /// Optional: only find items with this parent
        /// </summary>
        public int?                  ParentId { get; set; }

        /// <summary>
        /// Optional: only find items with firstlevel = 1 
        /// An enum type item with parent = null is also considered as FirstLevel and will be included when FirstLevel = 1
        /// </summary>
        public bool?                 FirstLevel { get; set; }

        /// <summary>
        /// Optional: search for external id (e.g. exact match)
        /// </summary>
        public string ExternalId { get; set; }

        /// <summary>
        /// Optional, search for Abbreviation (exact match)
        /// </summary>
        public string Abbreviation { get; set; }

        public bool LimitToOrganization { get; set; }

        // Filters
        //--------------------------------------------------------

        public enum ActiveType { All, ActiveOnly };
        public enum ApplicableType { All, ApplicableOnly };

        public ActiveType Active { get; set; }
        public ApplicableType Applicable { get; set; }

        // Search string using wildcards
        public string                ContainsText { get; set; }
        public ContainsContextType   ContainsTextContext { get; set; }

        // Search options
        // -------------------------------------------------------
        public int?                  GetFromIndex { get; set; }
        /// <summary>
        /// When left unset, Active and Applicable default to All and OrderBy defaults to Priority,
        /// the first member of each enum.
        /// </summary>
        public SortOrderType         OrderBy { get; set; }

        public long?  OrganizationId { get; set; }

        /// <summary>
        /// Hash and equality both come from GetUniqueCode. A field added to the search must also go
        /// into GetUniqueCode, or two searches that differ in it count as equal.
        /// </summary>
        public override int GetHashCode() => this.GetUniqueCode().GetHashCode();

        public override bool Equals(object obj)
        {
            return obj is EnumSearchArguments otherSearchParameters ?
                    this.GetUniqueCode().Equals(otherSearchParameters.GetUniqueCode()) : false;
        }

        /// <summary>
        /// Virtual, so subclasses append their own fields to this code. Null fields show as empty
        /// text between the dashes.
        /// </summary>
        public virtual string GetUniqueCode() => $"{this.TypeId}-{this.Ids?.GetHashCode()}-{this.ParentId}-{this.ExternalId}-{Abbreviation}-{this.Active}-{this.Applicable}-{this.ContainsText}-{this.ContainsTextContext}-{this.GetFromIndex}-{this.OrderBy}-{this.FirstLevel}-{this.LimitToOrganization}-{this.OrganizationId}";
        
        /// <summary>
        /// Formulate the contains text to something that makes sense in case of numbers 
        /// E.g. "211" should have been expanded to "21.1" since that is how it is stored in database.
        /// </summary>
        public string ExpandedContainsText
        {
            // Inserts a dot after every two digits as long as a digit follows. The loop steps by 3
            // because each insert lengthens the string. For example, "21" stays as it is, "211"
            // gives "21.1" and "21101" gives "21.10.1". Null or non-digit text is returned
            // unchanged.
            get
            {
                if (this.ContainsTextIsOnlyDigits())
                {
                    string toReturn = this.ContainsText;
                    for (int i = 0; i < toReturn.Length - 2; i += 3)
                    {
                        toReturn = toReturn.Insert(i + 2, ".");
                    }

                    return toReturn;
                }
                else
                {
                    return this.ContainsText;
                }
            }
            
        }

        public bool ContainsTextIsOnlyDigits()
        {
            if (this.ContainsText == null) return false;
            // Null or empty text gives false. \d also matches non-ASCII decimal digits.
            return Regex.IsMatch(this.ContainsText, @"^\d+$", RegexOptions.Compiled);
        }

        public EnumSearchArguments()
        {
            // All is the default, so a full text search needs no flags set.
            this.ContainsTextContext = ContainsContextType.All;
        }
    }
}
