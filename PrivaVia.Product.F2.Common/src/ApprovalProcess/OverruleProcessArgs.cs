/*
 * Builds an editable copy of one approval process from an ApprovalProcessDTO, applies step and
 * approver edits to it, and then compares it with the original DTO to get a list of change
 * objects. Each change decides whether it may be overruled and gives localized reasons when it may
 * not. The edit methods share the Steps list and keep each step's and approver's Index equal to
 * its list position. Steps and approvers created by an edit keep OriginalStepId or
 * OriginalApproverId at 0, which is how GetChanges tells them from original ones. GetChanges,
 * CanOverrule and the string methods must get the same original DTO that the model was built from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using static PrivaVia.Utility.FileLocalizer;

namespace PrivaVia.Product.F2.Common.ApprovalProcess;

/// <summary>
/// Steps holds the edited steps in process order, and the edit methods below address steps and
/// approvers by list index.
/// </summary>
[JsonAllowed]
public class OverruleProcessArgs
{
    public long DossierNodeId { get; set; }
    public DateTime LastUpdated { get; set; }
    public bool IsStarted { get; set; }
    public bool FinallyApproved { get; set; }
    public bool ToBeReopened { get; set; }
    public List<OverruleStepArgs> Steps { get; set; }
    public DossierOperations.PartiesWithoutAccessArgs? PartiesWithoutAccessArgs { get; set; }

    /// <summary>
    /// True only for a started process that is not finally approved; CanOverrule rejects everything
    /// when this is false.
    /// </summary>
    public bool Can => IsStarted && !FinallyApproved;

    public string? VersionComment { get; set; }

    public OverruleProcessArgs() { }

    /// <summary>
    /// Maps each DTO step to step args, casting it to ApprovalStepDTO and linking it back through
    /// s.Id as OriginalStepId. The step-after flag is true only when a next step exists and all its
    /// approvers are Approved or ConditionallyApproved. For example, with steps [A, B] where both
    /// approvers of B have approved, A gets true and B, being last, gets false.
    /// </summary>
    public OverruleProcessArgs(ApprovalProcessDTO overruleDTO)
        : this(overruleDTO.DossierNodeId, overruleDTO.Steps.Select(s =>
            new OverruleStepArgs(overruleDTO.Steps.IndexOf(s), s.Approvers, ((ApprovalStepDTO)s).CurrentStep,
                ((ApprovalStepDTO)s).ThisStepIsAfterCurrentStep, overruleDTO.Started, overruleDTO.Steps.Count > 1,
                s.SequenceNumber,
                overruleDTO.Steps.IndexOf(s) + 1 < overruleDTO.Steps.Count &&
                overruleDTO.Steps[overruleDTO.Steps.IndexOf(s) + 1].Approvers.All(a =>
                    a.ApprovalStatus == ApprovalStatus.Approved ||
                    a.ApprovalStatus == ApprovalStatus.ConditionallyApproved), s.Id)).ToList(),
            overruleDTO.Started, overruleDTO.Approved, overruleDTO.ToBeReopened, overruleDTO.LastUpdated) { }

    /// <summary>
    /// Pushes isStarted into every step's ProcessStarted, replacing any value the steps carried, so
    /// steps must be non-null.
    /// </summary>
    public OverruleProcessArgs(long dossierNodeId, List<OverruleStepArgs> steps, bool isStarted, bool finallyApproved,
        bool toBeReopened, DateTime lastUpdated)
    {
        ToBeReopened = toBeReopened;
        DossierNodeId = dossierNodeId;
        LastUpdated = lastUpdated;
        IsStarted = isStarted;
        FinallyApproved = finallyApproved;
        Steps = steps;
        foreach (OverruleStepArgs s in Steps)
        {
            s.ProcessStarted = isStarted;
        }
    }

    /// <summary>
    /// Holds Default.Localize, and all user-facing text in this class and its nested change classes
    /// is formatted through it.
    /// </summary>
    protected static LocalizeFormatDelegate @_ = Default.Localize;

    /// <summary>
    /// True when any approver is PendingReview or ConditionallyApproved and its ReturnProgress is
    /// anything other than All, including null.
    /// </summary>
    public bool CanReopen => Steps.Any(s =>
        s.Approvers.Any(a => (a.ApprovalStatus == ApprovalStatus.PendingReview ||
                              a.ApprovalStatus == ApprovalStatus.ConditionallyApproved) &&
                             a.ReturnProgress != ReturnProgressEnum.All));

    #region Optional operation methods

    /// <summary>
    /// An index out of range on either level leaves the model unchanged. After removal, a single
    /// remaining approver loses the more-than-one flag, and the approvers are renumbered so that
    /// later index-based calls reach the right entries. For example, removing index 1 from [a, b,
    /// c] leaves [a, c] with indices 0 and 1.
    /// </summary>
    public void RemoveApprover(int stepIndex, int approverIndex)
    {
        OverruleStepArgs? step = -1 < stepIndex && stepIndex < Steps.Count ? Steps[stepIndex] : null;
        OverruleApproverArgs? approver =
            step != null && -1 < approverIndex && approverIndex < step.Approvers.Count
                ? step.Approvers[approverIndex]
                : null;
        if (step == null || approver == null) return;
        step.Approvers.Remove(approver);
        if (step.Approvers.Count == 1) step.Approvers.First().MoreThanOneApproverOnStep = false;
        int index = 0;
        foreach (OverruleApproverArgs x in step.Approvers)
        {
            x.Index = index;
            index++;
        }
    }

    /// <summary>
    /// Only the Party is swapped, so the approver keeps its status and OriginalApproverId.
    /// GetChanges then reports a replacement when the party's Id differs from the original actor's
    /// Id. Indices out of range change nothing.
    /// </summary>
    public void ReplaceApprover(int stepIndex, int approverIndex, EsdhParty party)
    {
        OverruleStepArgs? step = -1 < stepIndex && stepIndex < Steps.Count ? Steps[stepIndex] : null;
        OverruleApproverArgs? approver =
            step != null && -1 < approverIndex && approverIndex < step.Approvers.Count
                ? step.Approvers[approverIndex]
                : null;
        if (Steps.Any(s => s.Approvers.Contains(approver)))
        {
            if (approver != null) approver.Party = party;
        }
    }

    /// <summary>
    /// The new approver starts at status None with OriginalApproverId 0, which GetChanges reads as
    /// added. It takes the step's current and after-current flags. Its Index is the old count,
    /// which is its appended position.
    /// </summary>
    public void AddApprover(int stepIndex, EsdhParty party)
    {
        OverruleStepArgs? step = -1 < stepIndex && stepIndex < Steps.Count ? Steps[stepIndex] : null;
        if (step != null)
        {
            OverruleApproverArgs approverArgs = new OverruleApproverArgs(step.Approvers.Count, party,
                ApprovalStatus.None, null, false, IsStarted,
                step.OnCurrentStep, step.AfterCurrentStep, step.Approvers.Count > 0, 0);
            step.Approvers.Add(approverArgs);
            // Once a second approver exists, every approver on the step is flagged as sharing it,
            // the first one included.
            if (step.Approvers.Count > 1)
            {
                foreach (OverruleApproverArgs x in step.Approvers)
                {
                    x.MoreThanOneApproverOnStep = true;
                }
            }

            // Renumbers after the append, so Index stays equal to list position.
            int index = 0;
            foreach (OverruleApproverArgs x in step.Approvers)
            {
                x.Index = index;
                index++;
            }
        }
    }

    /// <summary>
    /// An index out of range yields null, and the step is then not found. Only Index is renumbered
    /// here; SequenceNumber keeps its existing values.
    /// </summary>
    public void RemoveStep(int stepIndex)
    {
        OverruleStepArgs? step = -1 < stepIndex && stepIndex < Steps.Count ? Steps[stepIndex] : null;
        if (Steps.Contains(step))
        {
            Steps.Remove(step);
            // A single remaining step loses the more-than-one-step flag.
            if (Steps.Count == 1) Steps.First().MoreThanOneStepOnProcess = false;
            int index = 0;
            foreach (OverruleStepArgs x in Steps)
            {
                x.Index = index;
                index++;
            }
        }
    }

    /// <summary>
    /// Inserts a new step with one approver at status None and OriginalStepId 0. The new step
    /// copies the current and after-current flags of the step it follows. Its step-after flag is
    /// computed from the step that will follow it once it is inserted.
    /// </summary>
    public void AddStep(int afterStepIndex, EsdhParty approverParty)
    {
        OverruleStepArgs? afterThisStep = -1 < afterStepIndex && afterStepIndex < Steps.Count
            ? Steps[afterStepIndex]
            : null;
        // If afterThisStep = null => addStepBeforeFirst
        if (afterThisStep != null)
        {
            if (Steps.Contains(afterThisStep))
            {
                int index = Steps.IndexOf(afterThisStep);
                OverruleStepArgs newStepArgs = new OverruleStepArgs(index + 1, new List<OverruleApproverArgs>(),
                    afterThisStep.OnCurrentStep, afterThisStep.AfterCurrentStep, IsStarted, false,
                    afterThisStep.SequenceNumber, index + 1 < Steps.Count && Steps[index + 1].Approvers
                        .All(a =>
                            a.ApprovalStatus == ApprovalStatus.Approved ||
                            a.ApprovalStatus == ApprovalStatus.ConditionallyApproved), 0);
                OverruleApproverArgs approverArgs = new OverruleApproverArgs(newStepArgs.Approvers.Count, approverParty,
                    ApprovalStatus.None, null, false, IsStarted,
                    afterThisStep.OnCurrentStep, afterThisStep.AfterCurrentStep, false, 0);
                newStepArgs.Approvers.Add(approverArgs);
                Steps.Insert(index + 1, newStepArgs);
            }
        }
        else
        {
            // Insert at the front: the step is marked after-current and not current, and its
            // step-after flag comes from the present first step. With an empty list the flag is
            // false.
            OverruleStepArgs stepArgs = new OverruleStepArgs(0, new List<OverruleApproverArgs>(),
                false, true, IsStarted, false, 1,
                Steps.FirstOrDefault()?.Approvers
                    .All(a =>
                        a.ApprovalStatus == ApprovalStatus.Approved ||
                        a.ApprovalStatus == ApprovalStatus.ConditionallyApproved) ?? false, 0);
            OverruleApproverArgs approverArgs = new OverruleApproverArgs(stepArgs.Approvers.Count, approverParty,
                ApprovalStatus.None, null, false, IsStarted, false, true, false, 0);
            stepArgs.Approvers.Add(approverArgs);
            Steps.Insert(0, stepArgs);
        }

        // Renumbers every step: Index becomes the position and SequenceNumber becomes position +
        // 1. For example, adding after index 0 to steps numbered 1, 2, 3 gives 1, 2, 3, 4, with
        // the new step as number 2.
        int i = 1;
        foreach (OverruleStepArgs s in Steps)
        {
            s.Index = i - 1;
            s.SequenceNumber = i;
            i++;
        }
    }

    /// <summary>
    /// The return step is the first step that has a PendingReview or ConditionallyApproved
    /// approver. The first such approver on it is the returning approver, and when there is none
    /// nothing changes.
    /// </summary>
    [End]
    public void Reopen()
    {
        OverruleStepArgs? currentStep = Steps.FirstOrDefault(s => s.OnCurrentStep);
        OverruleStepArgs? returnStep = Steps.FirstOrDefault(s =>
            s.Approvers.Any(a =>
                a.ApprovalStatus == ApprovalStatus.PendingReview ||
                a.ApprovalStatus == ApprovalStatus.ConditionallyApproved));
        OverruleApproverArgs? returnApprover =
            returnStep?.Approvers.FirstOrDefault(a =>
                a.ApprovalStatus == ApprovalStatus.PendingReview ||
                a.ApprovalStatus == ApprovalStatus.ConditionallyApproved);
        if (returnApprover == null) return;
        // The returning approver's progress is cleared before the steps are touched.
        returnApprover.ReturnProgress = null;
        // Steps are reopened strictly after the current step, up to and including the return step,
        // or from the first step if there is no current step. For example, with current step 2 and
        // return step 3 of 4, only step 3 is reopened. With return step 1 and current step 2,
        // steps 3 and 4 are reopened.
        bool clean = currentStep == null;
        foreach (OverruleStepArgs s in Steps)
        {
            if (clean) s.Reopen();
            // Updated after the reopen call, so the current step itself is reopened only when the
            // walk is already reopening.
            clean |= s == currentStep;
            // Cleared after the reopen call, so the return step itself is still reopened.
            clean &= s != returnStep;
        }

        // Makes GetChanges emit a ReopenChange, which lets the other changes pass their
        // reopened-dependent checks.
        ToBeReopened = true;
    }

    #endregion

    #region Overrule - validation

    /// <summary>
    /// Output order is a ReopenChange if flagged, then one AddStepChange per new step in list
    /// order, then, for each original step, the added approvers followed by its removed or replaced
    /// approvers. A step with no match gives a RemoveStepChange instead. The current step sequence
    /// number is 0 when no original step is current.
    /// </summary>
    public List<OverruleChange> GetChanges(ApprovalProcessDTO originalProcess)
    {
        ApprovalStepDTO? currentStep = originalProcess.Steps.Cast<ApprovalStepDTO>().FirstOrDefault(s => s.CurrentStep);
        List<OverruleChange> changes = new List<OverruleChange>();
        // True when any original approver is ConditionallyApproved, or is PendingReview with
        // ReturnProgress other than All and a ReturnToApproverId set. ReopenChange passes only
        // when this is true.
        bool returnedWithProgressMeOrNext = originalProcess.Steps.Any(s => s.Approvers.Any(a =>
            a.ApprovalStatus == ApprovalStatus.ConditionallyApproved ||
            (a.ApprovalStatus == ApprovalStatus.PendingReview && a is ApproverDTO approverDTO &&
             approverDTO.ReturnProgress != ReturnProgressEnum.All && approverDTO.ReturnToApproverId != null)));

        if (ToBeReopened)
            changes.Add(new ReopenChange
            {
                ReturnedWithProgressMeOrNext = returnedWithProgressMeOrNext,
                ProcessStarted = originalProcess.Started,
                AfterResumingSequenceNumber =
                    ApprovalOverruleHelper.GetSequenceNumberForStepAfterResumersStep(originalProcess)
            });

        // SequenceNumber is the new step's position in the edited list plus one. StepId is the
        // OriginalStepId of the step before it, which is 0 when it is first or when that step is
        // also new.
        foreach (OverruleStepArgs newStep in Steps.Where(s => s.OriginalStepId == 0))
        {
            int index = Steps.IndexOf(newStep);
            // Counts only Approved, and All over an empty approver list gives true, so a following
            // step without approvers counts as only approved.
            bool stepAfterOnlyHasApproved = Steps.Count > index + 1 &&
                                            Steps[index + 1].Approvers.All(a =>
                                                a.ApprovalStatus == ApprovalStatus.Approved);
            bool stepAfterHasMeOrNextReturner = Steps.Count > index + 1 && Steps[index + 1].Approvers.Any(a =>
                a.ApprovalStatus == ApprovalStatus.ConditionallyApproved ||
                (a.ApprovalStatus == ApprovalStatus.PendingReview &&
                 a.ReturnProgress != ReturnProgressEnum.All && a.IsReturner));
            changes.Add(new AddStepChange
            {
                ProcessStarted = originalProcess.Started,
                StepAfterOnlyHasApproved = stepAfterOnlyHasApproved,
                StepAfterHasMeOrNextReturner = stepAfterHasMeOrNextReturner,
                SequenceNumber = index + 1,
                AfterResumingSequenceNumber =
                    ApprovalOverruleHelper.GetSequenceNumberForStepAfterResumersStep(originalProcess),
                OriginalCurrentStepSequenceNumber = currentStep?.SequenceNumber ?? 0,
                StepId = index == 0 ? 0 : Steps[index - 1].OriginalStepId,
                InitialApprovers = newStep.Approvers.Select(a => a.Party!).ToList()
            });
        }

        // Original steps are matched to edited steps by Id only, so the edited position plays no
        // part in this comparison.
        foreach (ApprovalStepDTO step in originalProcess.Steps.Where(s => s.Id != 0))
        {
            OverruleStepArgs? stepArgs =
                Steps.FirstOrDefault(s => step.Id == s.OriginalStepId && s.OriginalStepId != 0);
            if (stepArgs != null)
            {
                // Approvers with OriginalApproverId 0 were added by AddApprover. The step-wide
                // flags come from the original approvers of the step.
                foreach (OverruleApproverArgs newApprover in stepArgs.Approvers.Where(a => a.OriginalApproverId == 0))
                {
                    changes.Add(new AddApproverChange
                    {
                        ProcessStarted = originalProcess.Started,
                        StepId = step.Id,
                        AllApproversOnStepApproved = step.Approvers.All(a =>
                            a.ApprovalStatus == ApprovalStatus.Approved ||
                            a.ApprovalStatus == ApprovalStatus.ConditionallyApproved),
                        AnyApproverOnStepRevising = step.Approvers.Any(a => a.ApprovalStatus == ApprovalStatus.Revising),
                        OriginalCurrentStepSequenceNumber = currentStep?.SequenceNumber ?? 0,
                        NewApproverParty = newApprover.Party,
                        SequenceNumber = step.SequenceNumber,
                        AfterResumingSequenceNumber =
                            ApprovalOverruleHelper.GetSequenceNumberForStepAfterResumersStep(originalProcess)
                    });
                }

                // Approvers are matched only within the same step, by OriginalApproverId. An
                // original approver with no match was removed. A match whose party Id differs from
                // the actor Id was replaced, and two null Ids compare equal.
                foreach (ApproverDTO approver in step.Approvers.Where(a => a.Id != 0))
                {
                    OverruleApproverArgs? approverArgs = stepArgs.Approvers.FirstOrDefault(a =>
                        a.OriginalApproverId == approver.Id && a.OriginalApproverId != 0);
                    if (approverArgs == null)
                    {
                        changes.Add(new RemoveApproverChange
                        {
                            ProcessStarted = originalProcess.Started,
                            StepId = step.Id,
                            OriginalCurrentStepSequenceNumber = currentStep?.SequenceNumber ?? 0,
                            NumberOfApproversOnStep = stepArgs.Approvers.Count,
                            OldApprover = approver,
                            SequenceNumber = step.SequenceNumber,
                            AfterResumingSequenceNumber =
                                ApprovalOverruleHelper.GetSequenceNumberForStepAfterResumersStep(originalProcess),
                            ApprovalStatus = approver.ApprovalStatus,
                            IsReturner = approver.ReturnToApproverId != null
                        });
                    }
                    else if (approverArgs.Party?.Id != approver.Actor?.Id)
                    {
                        changes.Add(new ReplaceApproverChange
                        {
                            ProcessStarted = originalProcess.Started,
                            StepId = step.Id,
                            OriginalCurrentStepSequenceNumber = currentStep?.SequenceNumber ?? 0,
                            OldApprover = approver,
                            ApprovalStatus = approver.ApprovalStatus,
                            NewApproverParty = approverArgs.Party,
                            SequenceNumber = step.SequenceNumber,
                            AfterResumingSequenceNumber =
                                ApprovalOverruleHelper.GetSequenceNumberForStepAfterResumersStep(originalProcess)
                        });
                    }
                }
            }
            else
            {
                changes.Add(new RemoveStepChange
                {
                    ProcessStarted = originalProcess.Started,
                    StepId = step.Id,
                    OriginalCurrentStepSequenceNumber = currentStep?.SequenceNumber ?? 0,
                    SequenceNumber = step.SequenceNumber,
                    AfterResumingSequenceNumber =
                        ApprovalOverruleHelper.GetSequenceNumberForStepAfterResumersStep(originalProcess),
                    AnyApproved = step.Approvers.Any(a => a.ApprovalStatus == ApprovalStatus.Approved),
                    AnyReturning = step.Approvers.Any(a =>
                        a.ApprovalStatus == ApprovalStatus.ConditionallyApproved ||
                        (a.ApprovalStatus == ApprovalStatus.PendingReview &&
                         (a as ApproverDTO)!.ReturnToApproverId != null)),
                    AnyRevising = step.Approvers.Any(a => a.ApprovalStatus == ApprovalStatus.Revising),
                    MoreThanOneStepOnProcess = Steps.Count > 0
                });
            }
        }

        return changes;
    }

    /// <summary>
    /// Each failed precondition gives one localized line ending in a newline. A non-empty result
    /// gets one more newline, which separates it from the per-change list. For example, an
    /// unstarted process with no steps gives two lines followed by a blank line.
    /// </summary>
    private string BasisNonOverrulableString
    {
        get
        {
            string result = "";
            result += !IsStarted ? @_("Cannot overrule unstarted process") + "\n" : "";
            result += FinallyApproved
                ? @_("You cannot overrule the approval process as it has been finally approved") + "\n"
                : "";
            result += Steps.Count == 0 ? @_("Cannot remove all steps") + "\n" : "";
            result += Steps.Any(s => s.Approvers.Count == 0)
                ? @_("Cannot remove all approvers on a step") + "\n"
                : "";
            return string.IsNullOrWhiteSpace(result) ? result : result + "\n";
        }
    }

    /// <summary>
    /// Each change that fails is rendered as its description, a colon, and its reasons on the
    /// following lines. The reopened flag is taken from whether any change is a ReopenChange, and
    /// GetChanges is recomputed inside the filter for that.
    /// </summary>
    public string NonOverruleableChangesString(ApprovalProcessDTO originalDTO)
    {
        string basis = BasisNonOverrulableString;
        string[] nonOverrulable = GetChanges(originalDTO)
            .Where(c => !c.CanOverrule(GetChanges(originalDTO).Any(p => p is ReopenChange)))
            .Select(ch => ch.ToString() + ":\n" + ch.CannotOverruleReason + "\n")
            .ToArray();
        return basis + StringUtility.Utility.SmartJoin("", "", "\n", nonOverrulable);
    }

    /// <summary>
    /// Lists every change found, whether or not it can be overruled.
    /// </summary>
    public string ChangesString(ApprovalProcessDTO originalDTO)
    {
        List<OverruleChange> changes = GetChanges(originalDTO);
        return StringUtility.Utility.SmartJoin(" - ", "", "\n - ", changes.ToArray());
    }

    public bool CanOverrule(ApprovalProcessDTO originalDTO)
    {
        // These are the same gates that BasisNonOverrulableString reports in text.
        if (!Can || Steps.Count == 0 || Steps.Any(s => s.Approvers.Count == 0)) return false;
        List<OverruleChange> changes = GetChanges(originalDTO);
        bool reopened = changes.Any(c => c is ReopenChange);
        // Every change must pass, so an empty change list passes once the gates above are met.
        return changes.All(c => c.CanOverrule(reopened));
    }

    #endregion

    #region Overrule - changes

    /// <summary>
    /// The base rule requires a started process and a change on or after the original current step.
    /// With no current step the number is 0, so every step passes. For example, with current step
    /// 3, a change on step 2 fails and reports that step 2 is before step 3.
    /// </summary>
    public abstract class OverruleChange
    {
        public bool ProcessStarted { get; set; }
        public long StepId { get; set; }
        public int OriginalCurrentStepSequenceNumber { get; set; }
        public int SequenceNumber { get; set; }
        public int? AfterResumingSequenceNumber { get; set; }

        public virtual bool CanOverrule(bool reopened) =>
            ProcessStarted && OriginalCurrentStepSequenceNumber <= SequenceNumber;

        //if OriginalCurrentStepSequenceNumber=0 => There is no current step

        public virtual List<string> CannotOverruleReasons
        {
            // Subclasses start from this list and append their own reasons. These lines are shown
            // only for changes whose CanOverrule is false.
            get
            {
                List<string> reasons = new List<string>();
                if (!ProcessStarted) reasons.Add(@_("Approval process has not yet been started"));
                if (OriginalCurrentStepSequenceNumber > SequenceNumber)
                    reasons.Add(@_("Step {0} is before the current approval step (step {1})", SequenceNumber,
                        OriginalCurrentStepSequenceNumber));
                return reasons;
            }
        }

        /// <summary>
        /// All the reasons, joined one per line.
        /// </summary>
        public string CannotOverruleReason => string.Join("\n", CannotOverruleReasons);

        /// <summary>
        /// Null when there are no reasons.
        /// </summary>
        public string? PrimaryCannotOverruleReason => CannotOverruleReasons.FirstOrDefault();

        /// <summary>
        /// On failure only the first reason is passed on.
        /// </summary>
        public CanResult CanOverruleWithResult(bool reopen = false)
        {
            return CanOverrule(reopen) ? CanResult.Success : CanResult.Failure(PrimaryCannotOverruleReason);
        }
    }

    /// <summary>
    /// An approver who has Approved or ConditionallyApproved can be changed only when the same
    /// overrule also reopens the process.
    /// </summary>
    public abstract class ApproverChange : OverruleChange
    {
        public ApproverDTO? OldApprover { get; set; }
        public ApprovalStatus ApprovalStatus { get; set; }

        public override bool CanOverrule(bool reopened)
        {
            return base.CanOverrule(reopened) &&
                   (reopened ||
                    (ApprovalStatus != ApprovalStatus.Approved && ApprovalStatus != ApprovalStatus.ConditionallyApproved));
        }
    }

    public class ReplaceApproverChange : ApproverChange
    {
        public EsdhParty? NewApproverParty { get; set; }

        public override bool CanOverrule(bool reopened)
        {
            return base.CanOverrule(reopened);
        }

        /// <summary>
        /// The approval reasons are added whatever the reopened flag is; they explain a failure
        /// only when no reopen is included.
        /// </summary>
        public override List<string> CannotOverruleReasons
        {
            get
            {
                List<string> reasons = base.CannotOverruleReasons;
                if (ApprovalStatus == ApprovalStatus.Approved)
                    reasons.Add(@_(
                        "{0} cannot be replaced, because they have already approved. Restart from step {1} to be able to replace {0}",
                        OldApprover!.Name.Trim(), AfterResumingSequenceNumber));
                if (ApprovalStatus == ApprovalStatus.ConditionallyApproved)
                    reasons.Add(@_(
                        "{0} cannot be replaced, because they have already conditionally approved. Restart from step {1} to be able to replace {0}",
                        OldApprover!.Name.Trim(), AfterResumingSequenceNumber));
                return reasons;
            }
        }

        public override string ToString()
        {
            return @_("Step {0}: {1} is replaced by {2}", SequenceNumber, OldApprover!.Name.Trim(),
                NewApproverParty!.Name.Trim());
        }
    }

    /// <summary>
    /// Blocked while any original approver on the step is Revising, even with a reopen. Adding to a
    /// step whose approvers have all approved needs a reopen.
    /// </summary>
    public class AddApproverChange : OverruleChange
    {
        public EsdhParty? NewApproverParty { get; set; }
        public bool AllApproversOnStepApproved { get; set; }
        public bool AnyApproverOnStepRevising { get; set; }

        public override bool CanOverrule(bool reopened)
        {
            return base.CanOverrule(reopened) && !AnyApproverOnStepRevising &&
                   (reopened || !AllApproversOnStepApproved);
        }

        public override List<string> CannotOverruleReasons
        {
            get
            {
                List<string> reasons = base.CannotOverruleReasons;
                if (AnyApproverOnStepRevising)
                    reasons.Add(@_("{0} cannot be added, because an approver on step is revising",
                        NewApproverParty?.Name?.Trim() ?? @_("Approver")));
                if (AllApproversOnStepApproved)
                    reasons.Add(@_(
                        "{0} cannot be added, because all approvers on step have already approved. Restart from step {1} to be able to add {0}",
                        NewApproverParty?.Name?.Trim() ?? @_("Approver"),
                        AfterResumingSequenceNumber));
                return reasons;
            }
        }

        public override string ToString()
        {
            return @_("Step {0}: {1} is added", SequenceNumber, NewApproverParty?.Name?.Trim() ?? @_("Approver"));
        }
    }

    /// <summary>
    /// Beyond the approval rule, a Revising approver and a PendingReview approver who returned the
    /// process can never be removed, even with a reopen.
    /// </summary>
    public class RemoveApproverChange : ApproverChange
    {
        //So we can validate, that if this is the last approver, then we cannot remove
        public int NumberOfApproversOnStep { get; set; }
        public bool IsReturner { get; set; }

        public override bool CanOverrule(bool reopened)
        {
            return base.CanOverrule(reopened) &&
                   ApprovalStatus != ApprovalStatus.Revising &&
                   (ApprovalStatus != ApprovalStatus.PendingReview || !IsReturner) &&
                   NumberOfApproversOnStep > 0;
        }

        public override List<string> CannotOverruleReasons
        {
            get
            {
                List<string> reasons = base.CannotOverruleReasons;
                if (ApprovalStatus == ApprovalStatus.Approved)
                    reasons.Add(@_(
                        "{0} cannot be removed, because they have already approved. Restart from step {1} to be able to remove {0}",
                        OldApprover!.Name.Trim(), AfterResumingSequenceNumber));
                if (ApprovalStatus == ApprovalStatus.ConditionallyApproved)
                    reasons.Add(@_("{0} cannot be removed, because they have already conditionally approved",
                        OldApprover!.Name.Trim()));
                if (ApprovalStatus == ApprovalStatus.PendingReview && IsReturner)
                    reasons.Add(@_(
                        "{0} cannot be removed, because they have returned the approval process - it has not yet been resumed",
                        OldApprover!.Name.Trim()));
                if (ApprovalStatus == ApprovalStatus.Revising)
                    reasons.Add(@_("{0} cannot be removed, because they are revising", OldApprover!.Name.Trim()));
                if (NumberOfApproversOnStep <= 0)
                    reasons.Add(@_("{0} cannot be removed, because they are the last approver on step",
                        OldApprover!.Name.Trim()));
                return reasons;
            }
        }

        public override string ToString()
        {
            return @_("Step {0}: {1} has been removed", SequenceNumber, OldApprover!.Name.Trim());
        }
    }

    /// <summary>
    /// Blocked by any returning or revising approver, whatever the reopened flag. An approved
    /// approver blocks removal only without a reopen, and removal also needs at least one edited
    /// step to remain.
    /// </summary>
    public class RemoveStepChange : OverruleChange
    {
        public bool AnyReturning { get; set; }
        public bool AnyRevising { get; set; }
        public bool AnyApproved { get; set; }
        public bool MoreThanOneStepOnProcess { get; set; }

        public override bool CanOverrule(bool reopened)
        {
            return base.CanOverrule(reopened) && !AnyReturning && !AnyRevising && (reopened || !AnyApproved) &&
                   MoreThanOneStepOnProcess;
        }

        public override List<string> CannotOverruleReasons
        {
            get
            {
                List<string> reasons = base.CannotOverruleReasons;
                if (AnyRevising)
                    reasons.Add(@_("Step {0} cannot be removed, because it contains a revising approver",
                        SequenceNumber));
                if (AnyReturning)
                    reasons.Add(@_("Step {0} cannot be removed, because it contains a returning approver",
                        SequenceNumber));
                if (AnyApproved)
                    reasons.Add(@_(
                        "Step {0} cannot be removed, because it contains approved approvers. Restart from step {1} to be able to remove step {0}",
                        SequenceNumber, AfterResumingSequenceNumber));
                if (!MoreThanOneStepOnProcess)
                    reasons.Add(@_(
                        "Step {0} cannot be removed, because it is the only step on the approval process",
                        SequenceNumber));
                return reasons;
            }
        }

        public override string ToString()
        {
            return @_("Step {0} has been removed", SequenceNumber);
        }
    }

    /// <summary>
    /// Without a reopen, a step cannot go in front of a step that has only approved approvers or a
    /// returning approver.
    /// </summary>
    public class AddStepChange : OverruleChange
    {
        public bool StepAfterOnlyHasApproved { get; set; }
        public bool StepAfterHasMeOrNextReturner { get; set; }
        public List<EsdhParty>? InitialApprovers { get; set; }

        public override bool CanOverrule(bool reopened)
        {
            return base.CanOverrule(reopened) && (reopened || (!StepAfterOnlyHasApproved && !StepAfterHasMeOrNextReturner));
        }

        public override List<string> CannotOverruleReasons
        {
            get
            {
                List<string> reasons = base.CannotOverruleReasons;
                if (StepAfterHasMeOrNextReturner)
                    reasons.Add(@_(
                        "You cannot add a step here, because the following step contains returning approver. Restart from step {0} to be able to add step here",
                        AfterResumingSequenceNumber));
                if (StepAfterOnlyHasApproved)
                    reasons.Add(@_(
                        "You cannot add a step here, because the following step only contains already approved approvers. Restart from step {0} to be able to add step here",
                        AfterResumingSequenceNumber));
                return reasons;
            }
        }

        public override string ToString()
        {
            return @_("Step {0} has been added with approvers: {1}.", SequenceNumber,
                string.Join(", ", InitialApprovers!.Select(a => a.Name.Trim())));
        }
    }

    /// <summary>
    /// Replaces the base rule completely and ignores the reopened flag, so the step position does
    /// not matter here.
    /// </summary>
    public class ReopenChange : OverruleChange
    {
        public bool ReturnedWithProgressMeOrNext { get; set; }

        public override bool CanOverrule(bool reopened) => ProcessStarted && ReturnedWithProgressMeOrNext;

        public override List<string> CannotOverruleReasons
        {
            get
            {
                List<string> reasons = new List<string>();
                if (!ProcessStarted) reasons.Add(@_("Approval process has not yet been started"));
                if (!ReturnedWithProgressMeOrNext)
                    reasons.Add(@_("Only approval process not starting over after resume can be reopened"));
                return reasons;
            }
        }

        public override string ToString()
        {
            return @_("The approval has been reopened");
        }
    }

    #endregion

    #region Arg classes

    /// <summary>
    /// Edited state of one step. OriginalStepId is 0 for steps created by AddStep.
    /// </summary>
    public class OverruleStepArgs
    {
        public int Index { get; set; }
        public long OriginalStepId { get; set; }
        public List<OverruleApproverArgs> Approvers { get; set; }
        public int SequenceNumber { get; set; }
        public bool OnCurrentStep { get; set; }
        public bool AfterCurrentStep { get; set; }
        public bool OnOrAfterCurrentStep => OnCurrentStep || AfterCurrentStep;
        public bool MoreThanOneStepOnProcess { get; set; }
        public bool StepAfterOnlyHasApproved { get; set; }
        public bool ProcessStarted { get; set; }

        public OverruleStepArgs() { }

        /// <summary>
        /// Builds args for the DTO step at index, with the same per-step rules as the DTO
        /// constructor of the outer class.
        /// </summary>
        public OverruleStepArgs(int index, ApprovalProcessDTO processDTO) : this(index, processDTO.Steps[index].Approvers,
            ((ApprovalStepDTO)processDTO.Steps[index]).CurrentStep,
            ((ApprovalStepDTO)processDTO.Steps[index]).ThisStepIsAfterCurrentStep, processDTO.Started,
            processDTO.Steps.Count > 1,
            processDTO.Steps[index].SequenceNumber,
            index < processDTO.Steps.Count - 1 && processDTO.Steps[index + 1].Approvers.All(a =>
                a.ApprovalStatus == ApprovalStatus.Approved ||
                a.ApprovalStatus == ApprovalStatus.ConditionallyApproved), processDTO.Steps[index].Id)
        {
        }

        /// <summary>
        /// Each approver is linked back through its Id as OriginalApproverId. A non-ApproverDTO
        /// gets a null party, and an approver counts as a returner when ReturnToApproverId is set.
        /// </summary>
        public OverruleStepArgs(int index, List<ApprovalActorBaseDTO> approvers, bool onCurrentStep,
            bool afterCurrentStep, bool isStarted,
            bool moreThanOneStepOnProcess, int sequenceNumber, bool stepAfterOnlyHasApproved, long originalStepId) :
            this(index, approvers
                    .Select(a => new OverruleApproverArgs(approvers.IndexOf(a), a is ApproverDTO ? ((ApproverDTO)a).Actor : null,
                        a.ApprovalStatus, (a as ApproverDTO)?.ReturnProgress,
                        ((ApproverDTO)a).ReturnToApproverId != null, isStarted,
                        onCurrentStep, afterCurrentStep,
                        approvers.Count > 1, a.Id))
                    .ToList(), onCurrentStep, afterCurrentStep, isStarted,
                moreThanOneStepOnProcess, sequenceNumber, stepAfterOnlyHasApproved, originalStepId)
        {
        }

        public OverruleStepArgs(int index, List<OverruleApproverArgs> approvers, bool onCurrentStep, bool afterCurrentStep,
            bool isStarted,
            bool moreThanOneStepOnProcess, int sequenceNumber, bool stepAfterOnlyHasApproved, long originalStepId)
        {
            Index = index;
            OriginalStepId = originalStepId;
            OnCurrentStep = onCurrentStep;
            AfterCurrentStep = afterCurrentStep;
            SequenceNumber = sequenceNumber;
            Approvers = approvers;
            ProcessStarted = isStarted;
            MoreThanOneStepOnProcess = moreThanOneStepOnProcess;
            StepAfterOnlyHasApproved = stepAfterOnlyHasApproved;
        }

        /// <summary>
        /// Only Approved becomes ApprovalSuspended; every other status, ConditionallyApproved
        /// included, is left as it is.
        /// </summary>
        public void Reopen()
        {
            foreach (OverruleApproverArgs a in Approvers)
            {
                if (a.ApprovalStatus == ApprovalStatus.Approved) a.ApprovalStatus = ApprovalStatus.ApprovalSuspended;
            }
        }

        /// <summary>
        /// Allowed only when every approver is None, ApprovalSuspended, or a non-returning
        /// PendingReview, and another step remains.
        /// </summary>
        public bool CanRemove => ProcessStarted && OnOrAfterCurrentStep && Approvers.All(a =>
            a.ApprovalStatus == ApprovalStatus.None || a.ApprovalStatus == ApprovalStatus.ApprovalSuspended ||
            (a.ApprovalStatus == ApprovalStatus.PendingReview &&
             !a.IsReturner)) && MoreThanOneStepOnProcess;

        /// <summary>
        /// Blocked once every approver has Approved or ConditionallyApproved, and All over an empty
        /// list gives true.
        /// </summary>
        public bool CanAddApprover => ProcessStarted && OnOrAfterCurrentStep &&
                                      !Approvers.All(a =>
                                          a.ApprovalStatus == ApprovalStatus.Approved ||
                                          a.ApprovalStatus == ApprovalStatus.ConditionallyApproved);

        /// <summary>
        /// Uses the step-after flag computed when the step was built or added, and that flag is not
        /// refreshed by later edits.
        /// </summary>
        public bool CanAddStepAfterThis => ProcessStarted && OnOrAfterCurrentStep && !StepAfterOnlyHasApproved;
    }

    /// <summary>
    /// Edited state of one approver. OriginalApproverId is 0 for approvers added by an edit.
    /// </summary>
    public class OverruleApproverArgs
    {
        public int Index { get; set; }
        public long OriginalApproverId { get; set; }
        public EsdhParty? Party { get; set; }
        public bool MoreThanOneApproverOnStep { get; set; }
        public bool OnCurrentStep { get; set; }
        public bool AfterCurrentStep { get; set; }
        public bool OnOrAfterCurrentStep => OnCurrentStep || AfterCurrentStep;
        public bool ProcessStarted { get; set; }
        public ApprovalStatus ApprovalStatus { get; set; }
        public ReturnProgressEnum? ReturnProgress { get; set; }
        public bool IsReturner { get; set; }

        public OverruleApproverArgs() { }

        public OverruleApproverArgs(int index, EsdhParty? party, ApprovalStatus approvalStatus,
            ReturnProgressEnum? returnProgress, bool isReturner, bool isStarted,
            bool onCurrentStep, bool afterCurrentStep, bool moreThanOneApproverOnStep, long originalApproverId)
        {
            Index = index;
            OriginalApproverId = originalApproverId;
            Party = party;
            ApprovalStatus = approvalStatus;
            ReturnProgress = returnProgress;
            IsReturner = isReturner;
            ProcessStarted = isStarted;
            OnCurrentStep = onCurrentStep;
            AfterCurrentStep = afterCurrentStep;
            MoreThanOneApproverOnStep = moreThanOneApproverOnStep;
        }

        /// <summary>
        /// Lets callers reset the shared-step flag, which the outer edit methods otherwise set
        /// directly.
        /// </summary>
        public void UpdateDerived(bool moreThanOneApproverOnStep)
        {
            MoreThanOneApproverOnStep = moreThanOneApproverOnStep;
        }

        /// <summary>
        /// Requires everything CanReplace needs. The approver must not be revising or a
        /// PendingReview returner, and must share the step with another approver.
        /// </summary>
        public bool CanRemove => ProcessStarted && CanReplace && ApprovalStatus != ApprovalStatus.Revising &&
                                 (ApprovalStatus != ApprovalStatus.PendingReview || !IsReturner) &&
                                 MoreThanOneApproverOnStep;

        /// <summary>
        /// Blocked for Approved or ConditionallyApproved approvers and for steps before the current
        /// one.
        /// </summary>
        public bool CanReplace => ProcessStarted
                                  && ApprovalStatus !=
                                  ApprovalStatus.Approved && ApprovalStatus != ApprovalStatus.ConditionallyApproved &&
                                  OnOrAfterCurrentStep;
    }

    #endregion
}
