/*
 * Metadata remover actions; None is zero and the rest count up from one.
 */
namespace PrivaVia.Product.F2.Common.DossierOperations
{
	public enum MetadataRemoverAction
	{
		None = 0,
		SuppressInternalWarning,
		ReplaceFormatOptions,
		KeepFormatOptions,
		UseMetaData,
		RemoveMetaData,
	}
}
