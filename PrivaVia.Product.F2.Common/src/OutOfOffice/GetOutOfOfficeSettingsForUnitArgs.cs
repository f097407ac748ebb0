/*
 * Names the unit, by doc id, whose out-of-office settings are read.
 */
namespace PrivaVia.Product.F2.Common.OutOfOffice
{
	public class GetOutOfOfficeSettingsForUnitArgs
	{
		public int DocId { get; set; }
	}
}
