/*
 * Describes one node in the template folder tree and decides what the current user may do there.
 * Label builds a localized display name from Type and the organization fields, and ToString
 * returns it. Equality and hashing rest on NodeId alone, so separate instances of the same node
 * compare equal. CanCreateSubfolder and CanDelete check Allowed first, then the user's
 * template-administrator privilege and unit membership, and return a CanResult with a localized
 * reason on failure.
 */
using System;
using PrivaVia.Utility;
using PrivaVia.Product.F2.Common.FolderTrees;

namespace PrivaVia.Product.F2.Common
{
	public class TemplateLocation : GenericBase
	{
		/// <summary>
		/// Every user-facing string in this class goes through FileLocalizer.Default.Localize, with
		/// optional format arguments.
		/// </summary>
		protected static LocalizeFormatDelegate _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

	    public long NodeId { get; set; }
		public int? OrganizationId { get; set; }
		public string OrganizationTitle { get; set; }
		public string OrganizationType {get;set;}
		public string OrganizationTypeDisplayString { get; set; }
		public bool Allowed { get; set; }
		public LocationType Type { get; set; }
		public bool HasChildren { get; set; }
		public bool IsSubFolder { get; set; }
		public bool HasSubFolders { get; set; }

		public string Label
		{
			get
			{
				// Authority and Operational fall through the switch and yield null, which ToString
				// then also returns.
				switch (Type)
				{
					case LocationType.All:
						return _("All document templates");
					case LocationType.Personal:
						return _("Personal templates");
					case LocationType.Standard:
						return _("Standard templates");
					case LocationType.IsTopAuthority:
						return OrganizationTitle;
					case LocationType.Organization:
						// With display string "Department" and title "HR" this gives "Department:
						// HR" after localization; without a display string the generic
						// organization format is used.
						if (!string.IsNullOrEmpty(OrganizationTypeDisplayString))
                        {
							return _("{0}: {1}", OrganizationTypeDisplayString, OrganizationTitle);
						}
						else
                        {
							return _("Organization: {0}#template", OrganizationTitle);
						}
			   }

				return null;
			}
		}

		public string FullTemplatePath { get; set; }
		public int? Position { get; set; }
		public bool Active { get; set; }

		public override string ToString()
		{
			return Label;
		}

		public enum LocationType
		{
			Standard = 1,
			Organization = 2,
			Personal = 3,
			Authority = 4,
			IsTopAuthority = 5,
			Operational = 6,
            All = 7
        }

		public override bool Equals(object obj)
		{
			TemplateLocation other = obj as TemplateLocation;
			if (other == null) return false;

			return NodeId == other.NodeId;
		}

		public override int GetHashCode()
		{
			return NodeId.GetHashCode();
		}

		public TemplateLocation()
		{
		}

		public TemplateLocation(TemplateLocation copyFrom)
		{
			// Copies all fields from copyFrom through the base-class helper rather than assigning
			// each property here.
			CopyAllUsingIL(this, copyFrom);
		}

		public CanResult CanCreateSubfolder(EsdhUserInfo uinf)
		{
            // Organization nodes show their title in messages; other types fall back to the
            // computed label.
            string title = OrganizationTitle ?? Label;
			// The checks run in order, and the first failing one decides the message returned.
			if (!Allowed)
			{
				return CanResult.Failure(_("Cannot create subfolder in '{0}' because you do not have write access to it.", title));
			}
			if (!uinf.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.TemplateAdministrator) && Type == LocationType.Standard)
			{
				return CanResult.Failure(_("Cannot create subfolder in 'standard' because you are not a template administrator.", title));
			}
			if (!uinf.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.TemplateAdministrator) && Type != LocationType.Standard && Type != LocationType.Personal && !(uinf.IsInUnit(this.OrganizationId)))
			{
				return CanResult.Failure(_("Cannot create subfolder in '{0}' because you are not in the unit and you are not a template administrator.", title));
			}
			return CanResult.Success;
		}
		public CanResult CanDelete(EsdhUserInfo uinf)
		{
            string title = OrganizationTitle ?? Label;
			if (!Allowed)
			{
				return CanResult.Failure(_("The folder '{0}' cannot be deleted because you do not have write access to it.", title));
			}
			// Only subfolders can be deleted; a top-level location is refused even with write
			// access.
			if (!IsSubFolder)
			{
				return CanResult.Failure(_("The folder '{0}' cannot be deleted.", title));
			}
			if (!uinf.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.TemplateAdministrator) && !(uinf.IsInUnit(this.OrganizationId)) && Type != LocationType.Organization && !(Type == LocationType.Personal))
			{
				return CanResult.Failure(_("The folder '{0}' cannot be deleted because you are not template administrator.", title));
			}
			return CanResult.Success;
		}
	}
}
