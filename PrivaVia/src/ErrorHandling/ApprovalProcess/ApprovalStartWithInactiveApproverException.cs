/*
 * Asks the user to confirm starting an approval process that contains inactive users, handing
 * localized message, question and caption texts to UserConfirmationException.
 */
using PrivaVia.ErrorHandling.ApprovalProcess;
using PrivaVia.Utility;

namespace PrivaVia.ErrorHandling.ApprovalProcess
{
	public class ApprovalStartWithInactiveApproverException : UserConfirmationException
	{
		public ApprovalStartWithInactiveApproverException() :
			base(
				_("The approval process, you are attempting to start, contains inactive users."), 
				_("The approval process, you are attempting to start, contains inactive users. Do you want to continue and start the approval?"),
				_("Approval process contains inactive users"))
		{
		}

		/// <summary>
		/// Static, so it is already set when the constructor's base call uses it.
		/// </summary>
		private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
	}
}
