/*
 * Where a synchronized resource is kept: installation folder or user folder.
 */
namespace PrivaVia.Product.F2.Common.ClientServerResourceSynchronization
{
	public enum Location
	{
		InstallationFolder,
		UserFolder,
	}
}
