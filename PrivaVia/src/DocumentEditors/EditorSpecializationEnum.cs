/*
 * Editor specialization with explicit values; None is 0 and so is the enum's default.
 */
namespace PrivaVia.DocumentEditors
{
	public enum EditorSpecializationEnum
	{
		None = 0, 
		OfficeEditor = 1,
		LocalEditor = 2
	}
}
