/*
 * Folder tree node kinds. Folders are numbered 1 to 6, while the two case node kinds use 1000007
 * and 1000008.
 */
namespace PrivaVia.Product.F2.Common.FolderTrees
{
	public enum TreeFolderTypes
	{
		CSearchResultsFolder = 1,
		ManagementCabinetResultsFolder = 2,
		PersonalFolderTopNode = 3,
		SharedUnitFolderTopNode = 4,
		PersonalFolderNode = 5,
		SharedUnitFolderNode = 6,
		TreeCase = 1000007,
		TreeCaseFolder = 1000008,
	}
}
