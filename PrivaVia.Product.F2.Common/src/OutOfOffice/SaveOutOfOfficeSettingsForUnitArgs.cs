/*
 * The same values to save, for the unit with the given doc id.
 */
namespace PrivaVia.Product.F2.Common.OutOfOffice
{
	public class SaveOutOfOfficeSettingsForUnitArgs : SaveOutOfOfficeSettingsArgs
	{
		public int DocId { get; set; }
	}
}
