/*
 * Builds string ids for tree and list nodes by joining a type prefix and the object's ids with
 * underscores, and builds SQL LIKE patterns that find ids embedding a given folder, saved search,
 * meeting or meeting forum. The prefixes live in private static properties, so MakeId and the
 * pattern builders share the same text. The pattern methods and
 * IsMainWindowFolderAssociatedObjectId match a prefix only where an underscore precedes it, that
 * is, where the node id sits inside a longer id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Product.F2.Common.ApprovalProcess.Secretariat;
using PrivaVia.Product.F2.Common.FolderTrees;
using PrivaVia.Product.F2.Common.MeetingOrganizer;
using PrivaVia.Product.F2.Common.PersonalInbox;
using PrivaVia.Product.F2.Common.PublicDisclosure;
using PrivaVia.Product.F2.Common.SearchTemplates.DTOs;

namespace PrivaVia.Product.F2.Common
{
	public class TreeIdHelper
	{
		private static string FolderString
		{
			get { return "Folder"; }
		}

		private static string SavedSearchString
		{
			get { return "List"; }
		}

		private static string OrganizationNodeString
		{
			get { return "OrgList"; }
		}
		private static string MeetingForumString
		{
			get { return "MeetingForum"; }
		}
		private static string MeetingString
		{
			get { return "MeetingItem"; }
		}
		/// <summary>
		/// Cases and case folders share the "CaseFolder" prefix; a case id has two parts after it
		/// and a case-folder id has three.
		/// </summary>
		private static string CaseString
		{
			get { return "CaseFolder"; }
		}
		private static string CaseFolderString
		{
			get { return "CaseFolder"; }
		}
		private static string PersonalInboxString
		{
			get { return "OnBehafOfInbox"; }
		}
		private static string PublicDisclosureString
		{
			get { return "PublicDisclosure"; }
		}
		private static string SearchTemplateString
		{
			get { return "SearchTemplateDTO"; }
		}
		private static string SearchWindowString
		{
			get { return "SearchWindow"; }
		}
		private static string SecretariatListString
		{
			get { return "SecretariatList"; }
		}

		public static string MakeId(Meeting meeting)
		{
			return $"{MeetingString}_{meeting.Id}";
		}
		public static string MakeId(MeetingForum meeting)
		{
			return $"{MeetingForumString}_{meeting.Id}";
		}
		public static string MakeId(SavedSearch search)
		{
			return $"{SavedSearchString}_{search.Id}";
		}

		public static string MakeId(EsdhParty organization)
		{
			// Reads DocId.Value, so the organization must have a DocId assigned.
			return string.Format("{0}_{1}", OrganizationNodeString, organization.DocId.Value);
		}

		public static string MakeId(Folder folder)
		{
			return string.Format("{0}_{1}", FolderString, folder.NodeId);
		}
		public static string MakeId(TreeFolderDTO folder)
		{
			return string.Format("{0}_{1}", FolderString, folder.FolderNodeId);
		}
		public static string MakeId(TreeCaseDTO treeCase)
		{
			// ParentId 5 and case number 42 give "CaseFolder_5_42".
			return $"{CaseString}_{treeCase.ParentId}_{treeCase.F2CaseNumber}";
		}
		public static string MakeId(TreeCaseFolderDTO folder)
		{
			return $"{CaseFolderString}_{folder.ParentId}_{folder.F2CaseNumber}_{folder.CaseFolderId}";
		}
		public static string MakeId(PersonalInboxDTO dto)
		{
			return $"{PersonalInboxString}_{dto.StaffId}";
		}
		public static string MakeId(FullPublicDisclosureSearchDTO dto)
		{
			return $"{PublicDisclosureString}_{dto.CaseNodeId}";
		}
		public static string MakeId(CaseSearchTemplateDTO dto)
		{
			return $"{SearchTemplateString}_{dto.Id}";
		}
		public static string MakeId(SecretariatList list)
		{
			return $"{SecretariatListString}_{list.DocId}";
		}
		public static string MakeId(SecretariatSearchEnum searchType, int docId)
		{
			// Adds the numeric enum value as an extra segment: a search type of value 2 with docId
			// 7 gives "SecretariatList_2_7", unlike the single segment from
			// MakeId(SecretariatList).
			return $"{SecretariatListString}_{(int)searchType}_{docId}";
		}

		public static bool IsMainWindowFolderAssociatedObjectId(string id)
        {
			// Requires an underscore before the prefix, so a bare "Folder_12" from MakeId(Folder)
			// does not match, nor does "SearchWindowFolder_12", whose prefix follows "Window".
			return id.Contains("_" + FolderString + "_");
		}

		public static string[] GetFolderAssociatedObjectIdLike(long folderNodeId)
		{
			// In LIKE syntax [_] matches a literal underscore instead of any single character;
			// folderNodeId 12 yields "[_]Folder[_]12" and "[_]SearchWindowFolder[_]12", and the
			// patterns carry no % wildcards of their own.
			return new string[] {
				string.Format("[_]{0}[_]{1}", FolderString, folderNodeId),
				string.Format("[_]{0}{1}[_]{2}", SearchWindowString, FolderString, folderNodeId)
			};
		}

		public static string[] GetSavedSearchAssociatedObjectIdLike(long savedSearchId)
		{
			// Same two-pattern scheme for saved searches, whose prefix is "List".
			return new string[] {
				string.Format("[_]{0}[_]{1}", SavedSearchString, savedSearchId),
				string.Format("[_]{0}{1}[_]{2}", SearchWindowString, SavedSearchString, savedSearchId)
			};
		}
		public static string[] GetMeetingAssociatedObjectIdLike(long meetingId)
		{
			return new string[] {
				string.Format("[_]{0}[_]{1}", MeetingString, meetingId),
				string.Format("[_]{0}{1}[_]{2}", SearchWindowString, MeetingString, meetingId)
			};
		}
		public static string[] GetMeetingForumAssociatedObjectIdLike(long meetingForumId)
		{
			return new string[] {
				string.Format("[_]{0}[_]{1}", MeetingForumString, meetingForumId),
				string.Format("[_]{0}{1}[_]{2}", SearchWindowString, MeetingForumString, meetingForumId)
			};
		}
	}
}
