/*
 * Holds the request to start an approval process and checks whether a given process may be
 * started, returning the first rule that fails as a localized failure.
 */
using System.Linq;
using PrivaVia.ErrorHandling.ApprovalProcess;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
	public class StartApprovalProcessArgs : IUserConfirmationArgs
	{
		/// <summary>
		/// Each message passes through the file localizer before it is wrapped in a failure.
		/// </summary>
		private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

		public long ApprovalProcessId { get; set; }
		public string Comment { get; set; }
		public string Instruction { get; set; }

		public PartiesWithoutAccessArgs PartiesWithoutAccessArgs { get; set; }

		public bool Confirmed { get; set; }

		public CanResult CanStart( IApprovalProcess process, bool hasDossierResponsible, bool throwOnNonConfirmedInactiveApprover )
		{
			// All over zero steps is true, so a process with no steps passes this check and is
			// caught by the step count check below.
			if( !process.ApprovalSteps.All( s => s.StepApprovers.All( a => a.HasApprover() ) ) )
				return CanResult.Failure( _( "You cannot start an approval process that has empty approvers" ) );

			if( !hasDossierResponsible )
				return CanResult.Failure( _( "You cannot start an approval process for a dossier without a responsible" ) );

			if( process.ApprovalSteps.Count == 0 )
				return CanResult.Failure( _( "You cannot start an approval process with no steps defined" ) );

			if( process.ApprovalSteps.Any( s => s.StepApprovers.Count == 0 ) )
				return CanResult.Failure( _( "You cannot start an approval process that have steps without approvers" ) );

			if( process.Started )
				return CanResult.Failure( _( "You cannot start an approval process that has already been started" ) );

			// Unconfirmed inactive approvers throw only when the flag is set; otherwise the check
			// falls through to success.
			if( !Confirmed && process.ApprovalSteps.Any( s => s.StepApprovers.Any( a => a.HasInactiveApprover() ) ) )
				if( throwOnNonConfirmedInactiveApprover )
					throw new ApprovalStartWithInactiveApproverException();

			return CanResult.Success;
		}
	}
}
