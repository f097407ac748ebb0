/*
 * Maps a base document relation and a derived user-details relation onto classes for the generic
 * database layer. Doc holds the columns shared by documents: key, title and type, an active flag
 * with an active-from/to window, created and edited stamps with their editors, and a replacing
 * document id. User extends Doc with address, phone, mail, mailbox, CPR update and team data. The
 * two are joined through the "userId" column named on User's Relation attribute.
 * UserEventLogHandler reads User's properties by reflection to find the fields it logs.
 */
using PrivaVia.Database.Generic;
using System;

namespace PrivaVia.Cabinet.Server.Server.Users
{
	#region Docs
	[Relation("Doc")]
	public abstract class Doc
	{
		/// <summary>
		/// The key is declared auto-increment, so the database assigns Id when a row is created and
		/// callers leave it unset.
		/// </summary>
		[Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
		public int Id { get; set; }
		public string DocTitle { get; set; }
		public string DocType { get; set; }
		public int? DocActive { get; set; }
		public DateTime? DocActiveFrom { get; set; }
		public DateTime? DocActiveTo { get; set; }
		public DateTime? DocCreatedDate { get; set; }
		public DateTime? DocEditedDate { get; set; }
		public int? DocCreatedBy { get; set; }
		public int? DocEditedBy { get; set; }
		public int? DocReplacedByDocId { get; set; }
		/// <summary>
		/// Marked Derived with its own SQL expression. UserEventLogHandler drops every User
		/// property whose first Mapping attribute has a Field other than the enum's default value.
		/// </summary>
		[Mapping(Field.Derived, Sql = "DocSearchId")]
		public int DocSearchId { get; set; }
	}
	#endregion

    /// <summary>
    /// Rows here extend a Doc row, and BaseTypeRelationColumn names "userId" as the column that
    /// points back to the base relation.
    /// </summary>
    [Relation("UserDetails", BaseTypeRelationColumn = "userId")]
    public class User : Doc
    {
        public string UserAddressCo { get; set; }
        public string UserAddressRoadName { get; set; }
        public string UserAddressHouseNumber { get; set; }
        public string UserAddressHouseLetter { get; set; }
        public string UserAddressFloor { get; set; }
        public string UserAddressDoor { get; set; }
        public string UserAddress1 { get; set; }
        public string UserAddress2 { get; set; }
        public string UserCountryCode { get; set; }
        public string UserPostalCode { get; set; }
        public string UserCity { get; set; }
        public string UserPrivatePhone { get; set; }
        public string UserPrivateLocal { get; set; }
        public string UserWorkPhone { get; set; }
        public string UserWorkLocal { get; set; }
        public string UserMobilePhone { get; set; }
        public string UserTelefax { get; set; }
        public string UserEMail { get; set; }
        public string UserWebSite { get; set; }
        public string UserCPR { get; set; }
        public string MailserverAccountId { get; set; }
        public string MailserverAddress { get; set; }
        public bool CheckMailbox { get; set; }
        public bool AlwaysUseMailbox { get; set; }
        public DateTime? LastUpdatedFromCPR { get; set; }
        public DateTime? LastUpdatedFromCPRAbonnement { get; set; }
        public bool ProtectedAddress { get; set; }
        public DateTime? SynchronizationTime { get; set; }
        public int? OnBehalfOfApproverGroupId { get; set; }
        public bool OnlyTeamMembershipAllowed { get; set; }
        public string UserJobTitle { get; set; }
        public string Initials { get; set; }
        public string CPRStatusCode { get; set; }
        
        /// <summary>
        /// UserEventLogHandler records this value as the staff id when it compares two User
        /// objects.
        /// </summary>
        public int StaffId { get; set; }
    }
}
