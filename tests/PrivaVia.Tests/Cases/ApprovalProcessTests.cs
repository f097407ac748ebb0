/*
 * Drives the approval classes directly, with no database. The tests cover when a process may start
 * and when it counts as approved, how an approver's conditional return and resume change its
 * status and return level, and which steps an overrule lets a new step follow.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using Xunit;

namespace PrivaVia.Tests.Cases
{
    // The approval engine's process and approvers, as the engine drives them once loaded.
    public class ApprovalProcessTests
    {
        /// <summary>
        /// Builds a step with the given sequence number and approvers; with no approvers the step
        /// is empty.
        /// </summary>
        private static ApprovalStep Step(int sequenceNumber, params Approver[] approvers) =>
            new ApprovalStep { SequenceNumber = sequenceNumber, Approvers = new List<Approver>(approvers) };

        [Fact]
        public void A_process_starts_only_with_filled_steps_and_is_approved_only_when_it_leaves_the_last_step()
        {
            // The start check is asked again after each change, so every message shows the first
            // rule the process still breaks.
            var start = new StartApprovalProcessArgs { Confirmed = true };
            var process = new ApprovalProcess(9, false) { Steps = new List<ApprovalStep>() };
            // The checks come in this order: no steps at all, then a step with no approvers, then
            // an approver with no approver doc id.
            Assert.Contains("no steps", start.CanStart(process, true, true).Message);
            process.Steps.Add(Step(1));
            Assert.Contains("steps without approvers", start.CanStart(process, true, true).Message);
            process.Steps.Add(Step(2, new Approver()));
            Assert.Contains("empty approvers", start.CanStart(process, true, true).Message);

            process.Steps = new List<ApprovalStep> { Step(1, new Approver { ApproverDocId = 4 }), Step(2, new Approver { ApproverDocId = 5 }) };
            // With the second flag false, a process that otherwise passes is refused for lacking a
            // responsible.
            Assert.Contains("without a responsible", start.CanStart(process, false, true).Message);
            Assert.True(start.CanStart(process, true, true).Can);

            // Starting makes the first step current, and a second start check now fails because
            // the process has already been started.
            process.StartProcess(0);
            Assert.Same(process.Steps[0], process.GetCurrentStep());
            Assert.Contains("already been started", start.CanStart(process, true, true).Message);

            // A null next step sent to the responsible does not approve the process. Sent on with
            // toResponsible false, it approves the process and sets FinishedDate.
            process.SetCurrentStep(null, toResponsible: true);
            Assert.False(process.Approved);
            Assert.Null(process.FinishedDate);
            process.SetCurrentStep(null, toResponsible: false);
            Assert.True(process.Approved);
            Assert.NotNull(process.FinishedDate);
        }

        [Fact]
        public void A_conditional_return_becomes_a_plain_return_when_its_level_is_lowered_and_cannot_be_raised_again()
        {
            var approver = new Approver();
            // A conditional return counts as an approval with a date, not as a pending review.
            approver.Return(new ApprovalDecisionArgs { Comment = "fix page 2", ReturnProgress = ReturnProgressEnum.Conditional }, null);
            Assert.Equal(ApprovalStatus.ConditionallyApproved, approver.ApprovalStatus);
            Assert.NotNull(approver.ApprovedDate);

            // Lowering the level to Me turns it into a plain return: the status goes back to
            // PendingReview and ApprovedDate is cleared.
            approver.SetReturnProgress(ReturnProgressEnum.Me);
            Assert.Equal(ApprovalStatus.PendingReview, approver.ApprovalStatus);
            Assert.Null(approver.ApprovedDate);

            // Once the level has been lowered it cannot be raised again: asking for Next throws
            // AccessDeniedException.
            Assert.Throws<AccessDeniedException>(() => approver.SetReturnProgress(ReturnProgressEnum.Next));
        }

        [Fact]
        public void Only_a_revising_actor_resumes_and_not_above_the_level_its_returner_chose()
        {
            var approver = new Approver();
            // An approver that was never made a revisor cannot resume.
            Assert.Throws<InvalidOperationException>(() => approver.Resume(new ApprovalDecisionArgs(), null));

            approver.SetAsRevisor(7, ReturnProgressEnum.Me);
            // A revisor whose returner chose Me cannot pass on the higher level Next.
            Assert.Throws<InvalidOperationException>(() => approver.Resume(new ApprovalDecisionArgs { LowerFwdReturnProgress = ReturnProgressEnum.Next }, null));

            approver.SetAsRevisor(7, ReturnProgressEnum.Next);
            // At Next, passing on Me is allowed. The resume clears the status and the returner's
            // id and keeps the lower level.
            approver.Resume(new ApprovalDecisionArgs { Comment = "done", ReturnProgress = ReturnProgressEnum.All, LowerFwdReturnProgress = ReturnProgressEnum.Me }, null);
            Assert.Equal(ApprovalStatus.None, approver.ApprovalStatus);
            Assert.Null(approver.ReturnersId);
            Assert.Equal(ReturnProgressEnum.Me, approver.LowerFwdReturnProgress);
        }

        [Fact]
        public void An_overrule_allows_no_new_step_before_a_fully_approved_step()
        {
            // Builds a step DTO with one approver, either the current step or a step after the
            // current one.
            ApprovalStepDTO StepDTO(bool current, ApprovalStatus status) => new ApprovalStepDTO
            {
                CurrentStep = current, ThisStepIsAfterCurrentStep = !current,
                Approvers = new List<ApprovalActorBaseDTO> { new ApproverDTO { ApprovalStatus = status } }
            };
            // Steps: current and unapproved, pending, and fully approved last.
            var process = new ApprovalProcessDTO { StartDate = DateTime.Now, Steps = new List<ApprovalStepBaseDTO>
                { StepDTO(true, ApprovalStatus.None), StepDTO(false, ApprovalStatus.None), StepDTO(false, ApprovalStatus.Approved) } };

            var overrule = new OverruleProcessArgs(process);
            Assert.True(overrule.Steps[0].CanAddStepAfterThis);
            // Step 1 is followed by the fully approved step 2, so no step may be added after it.
            Assert.False(overrule.Steps[1].CanAddStepAfterThis);

            // After AddStep at position 1, the step at index 2 still may not have a step added
            // after it.
            overrule.AddStep(1, new Product.F2.Common.EsdhParty());
            Assert.False(overrule.Steps[2].CanAddStepAfterThis);
        }
    }
}
