namespace PrivaVia.Product.F2.Common.F2Manager
{
	/// <summary>
	/// Contains all the possible PDF types.
	/// </summary>
	public enum PdfType
	{
		/// <summary>
		/// Lower-case member names; agenda is 0 and minutes is 1.
		/// </summary>
		agendaPdf = 0,
		minutesPdf = 1
	}
}
