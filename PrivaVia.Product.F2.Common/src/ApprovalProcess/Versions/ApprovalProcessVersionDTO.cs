/*
 * Represents a stored snapshot of an approval process and builds its two status texts from the
 * snapshot's steps. Both texts find the current step by matching CurrentStepId against the step
 * ids. They then choose a message from the first approver status found, in the order Revising,
 * ApprovalSuspended, PendingReview, None. StatusDetails also scans all steps for the first one
 * holding approvers who returned it, so it can name that step and those approvers. Each text is
 * computed on first read and cached in a field, so later changes to Steps or to statuses do not
 * alter a text that has already been read.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.Versions
{
	public class ApprovalProcessVersionDTO : ApprovalProcessBaseDTO
	{
		/// <summary>
		/// Id from the AppProcess_Version2 table. Is used as records are deleted, all exception handling regarding versions must happen on
		/// that version of the database record
		/// </summary>
		public long Id { get; set; }
		
		public override long DossierNodeId { get; set; }

		/// <summary>
		/// Date version is created
		/// </summary>
		/// Are set server-side
		public DateTime VersionCreatedDate { get; set; }

		public ApprovalVersionActionTypes? VersionCreatedActionType { get; set; }

		public long? VersionCreatedActorId { get; set; }
		public int? VersionCreatedActorUserId { get; set; }

		public string VersionCreatedByName { get; set; }
		public string VersionCreatedByImpersonatorName { get; set; }

		public int? VersionCreatedAtStep { get; set; }
		public string VersionComment { get; set; }

		/// <summary>
		/// Not the id used in ApprovalStep but instead the id that ApprovalStep ExecutionData has pointers to
		/// </summary>
		/// Is set server-side
		public long? CurrentStepId { get; set; }

		public string Description { get; set; }
		
		public int DossierVersion { get; set; }

		public bool NoAccess { get; set; }

		public ApprovalResponsibleVersionDTO Responsible { get; set; }
		/// <summary>
		/// Exposes the versioned responsible through the base IApprover property.
		/// </summary>
		public override IApprover ApprovalResponsible => Responsible;

		/// <summary>
		/// Status is over dynamic because the status may be changed on versions. Wherever there previously was a reference to this in server code or in F2 the developer
		/// should create a function that returns the string for each version case
		/// </summary>
		public override string StatusDescription
		{
			get
			{
				// Returns the cached text once it is set; a null result is not cached, so a null
				// text is recomputed on every read.
				if( _statusDescription != null ) return _statusDescription;

				if( Steps == null )
					return null;

				var processLength = Steps.Count;
				// Steps are cast to ApprovalStepVersionDTO, so any other step type throws; without
				// a CurrentStepId no step matches, and the process counts as not being at any
				// step.
				var currentStep = Steps.Cast<ApprovalStepVersionDTO>().FirstOrDefault( s => CurrentStepId.HasValue && CurrentStepId.Value == s.Id );

				// With no current step, the text only tells a finished process, using the Approved
				// flag, apart from one under revision by the responsible.
				if( currentStep == null )
				{
					if( FinishedDate.HasValue )
						_statusDescription = _("Finished - result: {0}", Approved ? _("Approved") : _("Not Approved"));
					else
						_statusDescription = _("Under revision by the responsible for the matter");
				}
				else
				{
					// A current step with null approvers gives null and leaves the cache empty.
					if( currentStep.Approvers == null ) return null;

					// Statuses are tried in priority order and the first one held by any approver
					// wins; for example, step 2 of 4 with one Revising and one None approver reads
					// as under revision at step 2 of 4.
					var usersUnderRevision = GetApproverDisplayTitleOfStatus( currentStep, ApprovalStatus.Revising );
					if( usersUnderRevision != null && usersUnderRevision.Count() > 0 )
						_statusDescription = _("Under revision at approval step {0} of {1}", currentStep.SequenceNumber, processLength);
					else
					{
						var usersThatRevise = GetApproverDisplayTitleOfStatus( currentStep, ApprovalStatus.ApprovalSuspended );
						if( usersThatRevise != null && usersThatRevise.Count() > 0 )
							_statusDescription = _("For reapproval at approval step {0} of {1}", currentStep.SequenceNumber, processLength);
						else
						{
							var usersWaitingToResume = GetApproverDisplayTitleOfStatus( currentStep, ApprovalStatus.PendingReview );
							if( usersWaitingToResume != null && usersWaitingToResume.Count() > 0 )
								_statusDescription = _("Waiting to be resumed at approval step {0} of {1}", currentStep.SequenceNumber, processLength);
							else
							{
								var usersUnknown = GetApproverDisplayTitleOfStatus( currentStep, ApprovalStatus.None );
								// If no approver has any of the four statuses, the text stays
								// null.
								if( usersUnknown != null && usersUnknown.Count() > 0 )
									_statusDescription = _("At approval step {0} of {1}", currentStep.SequenceNumber, processLength);
							}
						}
					}
				}

				return _statusDescription;
			}
		}
	
		/// <summary>
		/// Details can't be dynamic because we don't know which approvers have return the version. e.g. there is no data about the reason why a version was created, might have been retraction or returning. 
		/// </summary>
		public override string StatusDetails
		{
			get
			{
				if( _statusDetails != null ) return _statusDetails;

				if( Steps == null )
					return null;

				var processLength = Steps.Count;
				var currentStep = Steps.Cast<ApprovalStepVersionDTO>().FirstOrDefault( s => CurrentStepId.HasValue && CurrentStepId.Value == s.Id );

				// returnedFromStep stays 0 when no approver returned the process, and the messages
				// below read 0 as a retraction instead of a return.
				var returnedFromStep = 0;
				var lstReturned = new List<string>();
				string retractedApprovers = "";
				if( Steps != null && Steps.Any() )
				{
					var returned = false;
					// Stops at the first step that has a PendingReview or ConditionallyApproved
					// approver; for example, if step 2 has A pending review and B conditionally
					// approved, returnedFromStep is 2 and A and B are joined into
					// retractedApprovers.
					foreach( ApprovalStepVersionDTO step in Steps )
					{
						if( step.Approvers != null && step.Approvers.Any() )
						{
							foreach( ApproverVersionDTO approver in step.Approvers )
							{
								if( approver.ApprovalStatus == ApprovalStatus.PendingReview || approver.ApprovalStatus == ApprovalStatus.ConditionallyApproved )
								{
									returnedFromStep = step.SequenceNumber;
									lstReturned.Add( approver.DisplayTitle );
									returned = true;
								}
							}

							if( returned )
							{
								retractedApprovers = PrivaVia.StringUtility.Utility.SmartJoin( "", "", ", ", lstReturned.ToArray() );
								break;
							}
						}
					}
				}

				// Without a current step, a finished process takes precedence over the return
				// check; an unfinished one reads as after retraction, or as after return at
				// returnedFromStep.
				if( currentStep == null )
				{
					if( FinishedDate.HasValue )
						_statusDetails = _("Approval process has finished - result: {0}", Approved ? _("Approved") : _("Not Approved"));
					else if( returnedFromStep == 0 )
						_statusDetails = _("After retraction");
					else
						_statusDetails = _("After return at step {0} by the following approvers: {1}", returnedFromStep, retractedApprovers);
				}
				else
				{
					if( currentStep.Approvers == null ) return null;

					// Uses the same priority order as StatusDescription, but each branch names the
					// approvers who hold that status and picks the retraction or return wording
					// from returnedFromStep.
					var usersUnderRevision = GetApproverDisplayTitleOfStatus( currentStep, ApprovalStatus.Revising );
					if( usersUnderRevision != null && usersUnderRevision.Count() > 0 )
						if( returnedFromStep == 0 )
							_statusDetails = _("Under revision after retraction at approval step {1} of {2} by: {0}" , PrivaVia.StringUtility.Utility.SmartJoin( "", "", ", ", usersUnderRevision ), currentStep.SequenceNumber, processLength);
						else
							_statusDetails = _("Returned from step {3} by the following approvers: {4}. Now under revision at approval step {1} of {2} by: {0}" , PrivaVia.StringUtility.Utility.SmartJoin( "", "", ", ", usersUnderRevision ), currentStep.SequenceNumber, processLength, returnedFromStep, retractedApprovers);
					else
					{
						var usersThatRevise = GetApproverDisplayTitleOfStatus( currentStep, ApprovalStatus.ApprovalSuspended );
						if( usersThatRevise != null && usersThatRevise.Count() > 0 )
							if( returnedFromStep == 0 )
								_statusDetails = _("Suspended after retraction. Now for reapproval at approval step {1} of {2} awaiting the following approvers: {0}" , PrivaVia.StringUtility.Utility.SmartJoin( "", "", ", ", usersThatRevise ), currentStep.SequenceNumber, processLength);
							else
								_statusDetails = _("Suspended after return at step {3} by the following approvers: {4}. Now for reapproval at approval step {1} of {2} awaiting the following approvers: {0}" , PrivaVia.StringUtility.Utility.SmartJoin( "", "", ", ", usersThatRevise ), currentStep.SequenceNumber, processLength, returnedFromStep, retractedApprovers);
						else
						{
							var usersWaitingToResume = GetApproverDisplayTitleOfStatus( currentStep, ApprovalStatus.PendingReview );
							if( usersWaitingToResume != null && usersWaitingToResume.Count() > 0 )
								if( returnedFromStep == 0 )
									_statusDetails = _("After retraction waiting to be resumed at approval step {1} of {2} by: {0}" , PrivaVia.StringUtility.Utility.SmartJoin( "", "", ", ", usersWaitingToResume ), currentStep.SequenceNumber, processLength);
								else
									_statusDetails = _("Returned from step {3} by the following approvers: {4}. Now waiting to be resumed at approval step {1} of {2} by: {0}" , PrivaVia.StringUtility.Utility.SmartJoin( "", "", ", ", usersWaitingToResume ), currentStep.SequenceNumber, processLength, returnedFromStep, retractedApprovers);
							else
							{
								var usersUnknown = GetApproverDisplayTitleOfStatus( currentStep, ApprovalStatus.None );
								if( usersUnknown != null && usersUnknown.Count() > 0 )
									_statusDetails = _("Awaiting the following approvers: {0}" , PrivaVia.StringUtility.Utility.SmartJoin( "", "", ", ", usersUnknown ), currentStep.SequenceNumber, processLength);
							}
						}
					}
				}

				return _statusDetails;
			}
		}

		/// <summary>
		/// Every version reports Started as true, whatever its data.
		/// </summary>
		public override bool Started => true;

		/// <summary>
		/// Collects the display titles of the step's approvers that have exactly the given status;
		/// approvers are cast to ApproverVersionDTO, so any other type throws, and a null Approvers
		/// list throws too.
		/// </summary>
		private string[] GetApproverDisplayTitleOfStatus( ApprovalStepVersionDTO step, ApprovalStatus approvalStatus )
		{
			return step.Approvers
				.Cast<ApproverVersionDTO>()
				.Where( a => a.ApprovalStatus == approvalStatus )
				.Select( a => a.DisplayTitle ).ToArray();
		}
	}
}
