/*
 * Sends a dossier as M4 mail. UpdateAndSend forwards the dossier and its To, Cc and Bcc receivers
 * to the dossier handler with the M4Mail server type. ValidateForSend checks the license, the
 * dispatch arguments and the first To receiver's sign-up with the gateway. The dossier handler,
 * user settings handler and license service are created on first use and cached per instance,
 * while the current user is resolved from the container on each access.
 */
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.Dossier.DossierSend;
using PrivaVia.Cabinet.Server.Server.License;
using PrivaVia.F2.M4Mail.Gateway;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.M4Mail;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.Dossiers;
using PrivaVia.Product.F2.Common.MailQueue;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using log4net;
using PrivaVia.Product.F2.Common.CurrentUser;

namespace PrivaVia.Cabinet.Server.Server.M4Mail
{
	public class M4MailService : ISendDossierService
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(M4MailService));
		/// <summary>
		/// Localizes the validation messages; {0} in the sign-up message receives the receiver's
		/// email.
		/// </summary>
		private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

		public IM4MailGateway M4MailGateway { get; set; }
		public  ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
		private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
		private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

		private F2DossierHandler _dossierHandler;
		private F2DossierHandler DossierHandler { get { return _dossierHandler ?? (_dossierHandler = new F2DossierHandler()); } }

		private IF2UserSettingsHandler _userSettingsHandler;
		private IF2UserSettingsHandler UserSettingsHandler
		{
			get
			{
				if (_userSettingsHandler == null)
					_userSettingsHandler = ObjectContainer.PrivaViaInstance.Resolve<IF2UserSettingsHandler>();
				return _userSettingsHandler;
			}
		}

		private LicenseService _licenseService;
		private LicenseService LicenseService { get { return _licenseService ?? (_licenseService = new LicenseService()); } }

		private bool HasLicense { get { return LicenseService.LicenseInformation.M4MailLicensed; } }


		#region ISendDossierService

		public DossierTypes DossierType { get { return DossierTypes.SendM4Mail; } }

		public SendDossierResult UpdateAndSend(SendWithCheckArgs args, F2Dossier dossier, SenderAndReceivers senderAndReceivers)
		{
			// The attachment format is taken from the settings returned for the arguments 0 and
			// null, not from a lookup by the current user.
			DossierHandler.SendToExternalReceivers(dossier, senderAndReceivers.ToReceivers, senderAndReceivers.CcReceivers, senderAndReceivers.BccReceivers, MailServerTypes.M4Mail, UserSettingsHandler.GetSettingsForUser(0, null).DossierDefaultAttachementFormat);
			return new SendDossierResult();
		}

		public void ValidateForSend(ValidateForSendArgs args)
		{
			Condition.Requires(args, nameof(args)).IsNotNull();
			// The argument must be M4MailDispatchArgs, because the cast below depends on it.
			Condition.Requires(args.SendWithCheckArgs, nameof(args.SendWithCheckArgs)).IsNotNull().IsOfType(typeof(M4MailDispatchArgs));

			// The license is checked before any receiver validation, so an unlicensed installation
			// fails with this message even when the receivers are invalid.
			if (!HasLicense)
				throw new ValidationException(_("No license to M4 mail."));

			var sendArgs = (M4MailDispatchArgs)args.SendWithCheckArgs;
			// Runs the dispatch checks in the Send context; ThrowIfCannot stops validation when
			// they fail.
			sendArgs.CanSend(
				deliveryType: args.Dossier.DeliveryType,
				version: args.Dossier.ActiveVersion,
				sender: args.SenderAndReceivers.Sender,
				toReceivers: args.SenderAndReceivers.ToReceivers,
				ccReceivers: args.SenderAndReceivers.CcReceivers,
				bccReceivers: args.SenderAndReceivers.BccReceivers,
				context: M4MailDispatchArgs.Context.Send
			).ThrowIfCannot();

			//hybrid node should have been converted already
			var firstToReceiver = args.SenderAndReceivers.ToReceivers.First();
			// The gateway checks only the first To receiver, by synchronization key, CVR/CPR and
			// email. First throws InvalidOperationException if the To list is empty.
			if (!M4MailGateway.SignedUp(firstToReceiver.SynchronizationKey, firstToReceiver.CVRCPR, firstToReceiver.EMail))
				throw new ValidationException(_("Recipient with email address {0} is not signed up for M4 Mail.", firstToReceiver.EMail));
		}

		#endregion
	}
}
