using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.SecurityGroups.Utility;

namespace PrivaVia.Cabinet.Server.Server.AccessRestrictionHelp
{
	/// <summary>
	/// Checks whether a dossier's sender and recipients may access it, resolving its dependencies
	/// lazily on first use.
	/// </summary>
	public class AccessRestrictionHelpService
	{
		private ICurrentUserService _currentUserService;
		/// <summary>
		/// Resolved from the container on first access and cached for the lifetime of this
		/// instance.
		/// </summary>
		private ICurrentUserService CurrentUserService
		{
			get
			{
				if (_currentUserService == null)
					_currentUserService = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
				return _currentUserService;
			}
		}
		private F2DossierHandler _dossierHandler;
		private F2DossierHandler DossierHandler
		{
			get
			{
				if (_dossierHandler == null)
					_dossierHandler = new F2DossierHandler();
				return _dossierHandler;
			}
		}

		private EsdhUserInfo CurrentUserInfo => this.CurrentUserService.Context.CurrentUserInfo;

		/// <summary>
		/// Checks the dossier, and if it's not private, checks the access rights for sender and recipients. Handles the access restrictions errors that are found.
		/// </summary>
		public void CheckAndHandleAccessRestrictionAccessForSenderAndRecipients(long dossierNodeId, PartiesWithoutAccessArgs partiesWithoutAccessArgs)
		{
			// Loads the dossier first so the shared overload can read its privacy and inheritance
			// flags.
			var dossier = DossierHandler.Read(dossierNodeId);

			CheckAndHandleAccessRestrictionAccessForSenderAndRecipients(dossier, partiesWithoutAccessArgs);
		}

		/// <summary>
		/// Checks the dossier, and if it's not private, checks the access rights for sender and recipients. Handles the access restrictions errors that are found.
		/// </summary>
		public void CheckAndHandleAccessRestrictionAccessForSenderAndRecipients(F2Dossier dossier, PartiesWithoutAccessArgs partiesWithoutAccessArgs)
		{
			// In warning-return mode no check is made at all; a null argument counts as not in
			// that mode.
			if (partiesWithoutAccessArgs?.Mode == PartiesWithoutAccessArgs.AccessHandlingModeType.ReturnWarnings)
				return;

			// Private dossiers skip the sender and recipient check entirely.
			if (dossier.IsPrivate)
				return;

			var currentSender = EsdhPartyHandler.GetSender(dossier.NodeId, CurrentUserInfo);
			var currentRecipients = EsdhPartyHandler.GetReceivers(dossier.NodeId, CurrentUserInfo);
			var currentCC = EsdhPartyHandler.GetCCList(dossier.NodeId, CurrentUserInfo);
			var currentBcc = EsdhPartyHandler.GetBccList(dossier.NodeId, CurrentUserInfo);

			// Sender, To, CC and BCC are all checked together, with access inheritance taken into
			// account.
			var accessRestrictionResult = DossierHandler.CheckSecurityGroupAccessForSenderAndReceivers(dossier.NodeId, currentSender, currentRecipients, currentCC, currentBcc);
			DossierHandler.HandleAccessRestrictionErrors(accessRestrictionResult, partiesWithoutAccessArgs, dossier.NodeId, dossier.AccessInherit);
		}
	}
}
