using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Expressions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common.F2Subscriptions.ApprovalProcess;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
	/// <summary>
	/// One approval step: the deadline, the approvers and the notification preferences that come
	/// from the guide XML.
	/// </summary>
	public class ApprovalProcessStepDefinition
	{
		/// <summary>The deadline the approver who has the task in his worklist should have taken the action that brings the task back to the initiator</summary>
		[XmlElement]
		public ExpressionDefinition? Deadline { get; set; }

		/// <summary> Determine what the approval step should be submited to which people. </summary>
		/// <remarks> 
		/// <para>If the SubmitToSubmitter is True, all elemnts will be ignored.</para>
		/// <para>If you point the approval step to another approver than the submiter, then each of the multiple tags will be put into separate approval workflow invocations.</para>
		/// </remarks>
		[XmlArray("Approvers")]
		[XmlArrayItem("Approver")]
		public List<PartyReferenceSetDefinition>? Approvers { get; set; }
		/// <summary> Determine the type of informing there should be for a particular user. Settings in user options override these settings. Will convert into SubscribedToActions when extracted into guides. </summary>
		[XmlElement]
		public TaskGuideSubscribedToApprovalProcessActionsEnum? SubscribedToAction { get; set; }
		/// <summary> Determine the type of informing there should be for a particular user. Settings in user options override these settings. Will take precedance over SubscribedToAction. </summary>
		[XmlElement]
		public ApprovalProcessSubscribedToActionsDefinition? SubscribedToActions { get; set; }

		public void Check(CheckArgs args, String whereIsThis)
		{
			Approvers?.ForEach(p => p.Check(args, "ApprovalProcessStep in " + whereIsThis));
			// The deadline expression must evaluate to DateTime.
			if (Deadline is not null) args.CheckExpression(Deadline, "DateTime", "Deadline in ApprovalProcess in " + whereIsThis);
		}

		/// <summary>
		/// This returns null only when neither SubscribedToActions nor SubscribedToAction is set,
		/// so callers can tell "not configured" apart from None.
		/// </summary>
		public SubscribedToApprovalProcessActions? GetSubscribedToAction()
		{
			if (SubscribedToActions != null)
			{
				// NoExtraNotifications wins over every other flag, even if they are set too.
				if (SubscribedToActions.NoExtraNotifications != null)
					return SubscribedToApprovalProcessActions.NoExtraNotifications;

				var actions = SubscribedToApprovalProcessActions.NoExtraNotifications;

				// This plain assignment starts the flag set. The later checks OR further flags
				// into it.
				if (SubscribedToActions.WhenCommentIsAdded != null)
					actions = SubscribedToApprovalProcessActions.WhenStepChangesFromStepWithComment;

				if (SubscribedToActions.WhenFinallyApproved != null)
					actions |= SubscribedToApprovalProcessActions.WhenFinallyApproved;

				if (SubscribedToActions.WhenRevisitingAfterReturning != null)
					actions |= SubscribedToApprovalProcessActions.WhenRevisitingAfterReturning;

				if (SubscribedToActions.WhenStepChanges != null)
					actions |= SubscribedToApprovalProcessActions.WhenStepChanges;


				return actions;
			}
			else
			{

				if (SubscribedToAction.HasValue)
					switch (SubscribedToAction)
					{
						case TaskGuideSubscribedToApprovalProcessActionsEnum.Never:
							return SubscribedToApprovalProcessActions.NoExtraNotifications;

						case TaskGuideSubscribedToApprovalProcessActionsEnum.WhenReturning:
							return SubscribedToApprovalProcessActions.WhenRevisitingAfterReturning;

						case TaskGuideSubscribedToApprovalProcessActionsEnum.Always:
							return SubscribedToApprovalProcessActions.WhenStepChanges;

						default:
							throw new NotImplementedException();
					}
				return null;
			}
		}

		public void GetReferencedFields(ITaskGuideEnvironment env, DataSourceDefinition? dataSource, VarUtil varUtil, HashSet<FieldReference> fields)
		{
			// Approvers is dereferenced without a null check, so it must be present here.
			foreach (var approver in Approvers!)
				approver.GetReferencedFields(env, dataSource, varUtil, fields);

			String? deadlineExpression;

			// A deadline whose expression cannot be read is skipped, so it contributes no
			// referenced fields. It does not make the whole call fail.
			try
			{
				deadlineExpression = Deadline?.GetExpression();
			}
			catch
			{
				deadlineExpression = null;
			}

			if (deadlineExpression is not null)
				GetReferencedFieldsHelper.GetReferencedFields(deadlineExpression, env, dataSource, varUtil, fields);
		}
	}
}
