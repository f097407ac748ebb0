/*
 * Out-of-office settings that also carry the doc id of their unit.
 */
namespace PrivaVia.Product.F2.Common.OutOfOffice
{
	public class OutOfOfficeSettingsForUnitDTO : OutOfOfficeSettingsDTO
	{
		public int DocId { get; set; }
	}
}
