using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
	/// <summary>
	/// Argumenter i brug Requisition/distributed/send/update
	/// </summary>
	public class SendUpdateDistributedRequisitionArgs : SendUpdateRequisitionBaseArgs
	{
		/// <summary>
		/// Kontroller om det er muligt at opdatere requisitionen
		/// </summary>
		public new CanResult CanUpdate(IDistributedRequisition req, bool dossierIsLocked)
		{
			// A FeatureSetVersion of 0 means the two systems have not yet agreed on a feature set,
			// so no update is sent until they have.
			if (req.FeatureSetVersion == 0)
				return CanResult.Failure(_("The requisition cannot be updated because the feature set has not been negotiated."));

			// After the feature set check, the usual base update rules still apply.
			return base.CanUpdate(req, dossierIsLocked);
		}
	}
}
