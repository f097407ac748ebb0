/*
 * Blocks editing when a document's dossier has a running approval process and the current user is
 * not at its current step. It does this by throwing a confirmation exception with localized text
 * that names the pending approvers. The check runs only when the related app setting is on.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server;

public static class CanExecuteTestMethods
{
    private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

    public static void ThrowIfDossierHasActiveApproval(string documentKey, bool isEditDocument, UserInfo userInfo)
    {
        if (!ApprovalProcessAppSettings.ShowWarningIfTryingToEditDossierWithOngoingApprovalProcess)
        {
            return;
        }

        // The key must have the form type-id with exactly one hyphen, e.g. "doc-42" gives type
        // "doc" and id 42. Other shapes, non-numeric ids and types other than "doc" return without
        // checking.
        var splittedKey = documentKey.Split('-');
        if (splittedKey.Length != 2)
        {
            return;
        }

        var type = splittedKey.First();
        var canParse = long.TryParse(splittedKey.Last(), out long id);
        if (!canParse)
        {
            return;
        }

        if (type != "doc")
        {
            return;
        }

        var handler = new ApprovalProcessHandler();
        var approvalProcess = handler.GetApprovalProcessByNodeId(id);

        // Pending means started, with neither a finished nor a cancelled date; approvers is filled
        // by the step check.
        if (approvalProcess is { Started: true, FinishedDate: null, CancelledDate: null } &&
            !new ApprovalProcessService().AmIAtCurrentStep(approvalProcess, out List<Approver> approvers))
        {
            var txt = string.Empty;
            if (approvers.Count == 1)
            {
                txt = approvers[0].ApproverName;
            }
            else if (approvers.Count == 2)
            {
                txt = _("{0} and {1}", approvers[0].ApproverName, approvers[1].ApproverName);
            }
            else
            {
                // With three approvers A, B and C this yields "C, A and B": the first two form the
                // closing pair and the rest are listed before it. RemoveRange changes the list
                // that the step check returned.
                var last = _("{0} and {1}", approvers[0].ApproverName, approvers[1].ApproverName);
                approvers.RemoveRange(0, 2);
                txt = string.Join(", ", approvers.Select(a => a.ApproverName)) + ", " + last;
            }

            // isEditDocument only chooses between two wordings of the confirmation question.
            var longText = isEditDocument ? _("The dossier is pending approval by {0}. Are you sure you want to edit the document?", txt) : _("The dossier is pending approval by {0}. Are you wholly secure that you want to edit?", txt);
            var shortText = _("The dossier has an ongoing approval process");
            // Note, delegates in general doesnt work for WPF commands. Throwing exception works for both WPF and web
            throw new UserConfirmationException(longText, shortText);
        }
    }

}//CanExecuteTestMethods
