/*
 * Carries a whole edited approval process to be saved: process-level deadline and flags, steps
 * with their approvers and info recipients, observers and notification subscribers. The outer
 * class and each Step both take their default subscription actions from the shared settings
 * service, resolved through the global object container, so constructing either one needs that
 * container to be set up. A step can carry both an absolute Deadline and a RelativeDeadline in
 * days.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.F2Subscriptions;
using PrivaVia.Product.F2.Common.F2Subscriptions.ApprovalProcess;

namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
	public class SaveDesignModeChangesToProcessArgs
	{
		public long? ApprovalTemplateId { get; set; }
		public long? ApprovalProcessId { get; set; }

		public DateTime? Deadline { get; set; }
		public RelativeDate RelativeDeadline { get; set; }

		public bool Urgent { get; set; }
		public bool CreateAnswerAutomatically { get; set; }

		public EnumTypeItem ApprovalType { get; set; }

		/// <summary>
		/// Responsible actions to whose a person gets subscribed. Null if the person is not subscribed
		/// </summary>
		public SubscribedToApprovalProcessActions ResponsibleSubscribedToActions { get; set; }

		public List<Step> Steps { get; set; }
		public List<F2SubscriptionArgs> Observers { get; set; }

		public string TemplateName { get; set; }
		public int? TemplateOwner_DocId { get; set; }

		public PartiesWithoutAccessArgs PartiesWithoutAccessArgs { get; set; }

		public bool StartApprovalWithInactiveConfirmed { get; set; }

		public string ApprovalProcessDocumentTemplateName { get; set; }

		public string Language { get; set; }

		public DateTime LastUpdated { get; set; }

		public List<PrivaVia.Product.F2.Common.ApprovalProcess.Notifications.SaveNotificationSubscriberItem> Subscribers { get; set; }

		/// <summary>
		/// Lists start empty rather than null so callers can add to them directly, and the
		/// responsible's subscription is taken from the shared settings default.
		/// </summary>
		public SaveDesignModeChangesToProcessArgs()
		{
			var sharedSettings = PrivaVia.Castle.ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>();
			ResponsibleSubscribedToActions = sharedSettings.DefaultResponsibleSubscribedToAction;
			
			Observers = new List<F2SubscriptionArgs>();
			Steps = new List<Step>();
		}

		public class Step
		{
			/// <summary>
			/// Used for creating new approval processes
			/// </summary>
			public long? StepTemplateId { get; set; }

			/// <summary>
			/// Used when updating an existing approval process
			/// </summary>
			public long? Id { get; set; }

			public DateTime? Deadline { get; set; }
			public RelativeDate RelativeDeadline { get; set; }

			public VisibilityProfile VisibilityProfile { get; set; }

			public bool CaseAccess { get; set; }

			public List<Approver> Approvers { get; set; }
			public List<InfoRecipient> InfoRecipients { get; set; }
			
			/// <summary>
			/// Actions to subscribe a person to approval process. Null means that the person is not subscribed
			/// </summary>
			public SubscribedToApprovalProcessActions SubscribedToActions { get; set; }

			/// <summary>
			/// Each new Step gets its own empty approver and recipient lists and the shared default
			/// subscription, which is resolved from the container on every construction.
			/// </summary>
			public Step()
			{
				Approvers = new List<Approver>();
				InfoRecipients = new List<InfoRecipient>();
				SubscribedToActions = PrivaVia.Castle.ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>().DefaultSubscribedToAction;
			}
		}

		public class Approver : ISecretariatActor
		{
			public long? ApproverTemplateId { get; set; }
			public long? ApproverId { get; set; }

			public EsdhParty Person { get; set; }
		}

		public class InfoRecipient : ISecretariatActor
		{
			public long? RecipientTemplateId { get; set; }
			public long? RecipientId { get; set; }
			
			public EsdhParty Person { get; set; }
		}

		/// <summary>
		/// Gives approvers and info recipients a common view, so code can reach the party behind
		/// either one without knowing which kind it is.
		/// </summary>
		public interface ISecretariatActor
		{
			EsdhParty Person { get; }
		}
	}
}
