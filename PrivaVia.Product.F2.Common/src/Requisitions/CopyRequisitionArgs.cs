using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
	/// <summary>
	/// Argumenter i brug Requisition/copy/requisitions
	/// </summary>
	public class CopyRequisitionArgs
	{
		/// <summary>
		/// Localizes refusal texts; {0} placeholders are filled from the extra arguments.
		/// </summary>
		private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

		/// <summary>
		/// DocId på den rekvisition som skal kopieres
		/// </summary>
		public long CopyFromRequisitionId { get; set; } = 0;

		/// <summary>
		/// Koder der styrer hvilken type vanilla rekvisition (hvis nogen) der skal oprettes i den egne platform  
		/// </summary>
		public bool IsVanillaRequisition { get; set; } = false;

		/// <summary>
		/// Kontroller om det er muligt at kopiere requisitionen
		/// </summary>
		public CanResult CanCopy(IRequisition req)
		{
            // An unsaved requisition has nothing stored to copy from, so it is refused before the
            // unit check reads CreatedByUnitDocId.
            if (!req.Created)
                return CanResult.Failure(_("You cannot copy this requisition because has not yet been saved - save the requisition before copying", req.CreatedByUnitName));
            // Only members of the creating unit may copy. CreatedByUnitDocId is read with .Value
            // here.
            if (req.Created && !RequisitionSharedHelper.IsInUnit(req.CreatedByUnitDocId.Value))
                return CanResult.Failure(_("You cannot copy this requisition because you are not in the creating unit - only users in {0} can copy the requisition", req.CreatedByUnitName));

            return CanResult.Success;
		}
	}
}
