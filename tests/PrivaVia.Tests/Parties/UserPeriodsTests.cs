/*
 * Checks three time rules: creating an impersonation refuses an interval that runs backwards or
 * ends before now, deleting an Approvals entry issues one lookup of the pair's remaining entries
 * that also counts entries not yet started, and a party's out-of-office period includes both its
 * ends and is open where a date is null. The delete test records its SQL instead of running it.
 */
using PrivaVia.Cabinet.Server.Server.Impersonation;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Impersonation;
using PrivaVia.Tests.Database;
using Xunit;

namespace PrivaVia.Tests.Parties
{
    public class UserPeriodsTests
    {
        [Fact]
        public void An_impersonation_interval_must_run_forwards_and_not_end_in_the_past()
        {
            PartyTestUser.SignIn(3); // staff 7 lets staff 8 act on its behalf: no administrator needed
            var service = new ImpersonationService();
            // Only the period varies between the cases; the pair stays staff 8 acting for staff 7.
            CreateImpersonationArgs Args(DateTime? from, DateTime? to) => new CreateImpersonationArgs
            {
                User = UserIdentification.FromStaffId(8),
                OnBehalfOfUser = UserIdentification.FromStaffId(7),
                ActiveFrom = from,
                ActiveTo = to
            };
            // One instant serves both cases: a period from three days ahead to two days ahead runs
            // backwards.
            var now = DateTime.Now;

            Assert.Equal("Active from must be before active to.",
                Assert.Throws<ValidationException>(() => service.CreateImpersonation(Args(now.AddDays(3), now.AddDays(2)))).Message);
            // No start and an end yesterday: an end before now is refused even when the start is
            // open.
            Assert.Equal("Cannot create impersonations in the past.",
                Assert.Throws<ValidationException>(() => service.CreateImpersonation(Args(null, now.AddDays(-1)))).Message);
        }

        // The approver group membership that a later Approval entry of the same pair was given when it
        // was created stays when an earlier entry is deleted: the lookup of remaining entries counts future ones.
        [Fact]
        public void Deleting_an_approval_entry_looks_for_remaining_active_and_future_entries_of_the_pair()
        {
            PartyTestUser.SignIn(3);
            using (var recorder = new StatementRecorder())
            {
                // Nothing runs, so the table is missing.
                Assert.ThrowsAny<IndexOutOfRangeException>(() => new ImpersonationHandler().AfterDelete(
                    new Impersonation { StaffId = 8, OnBehalfOfStaffId = 7, Scope = ImpersonationScope.Approvals }));

                // Exactly one statement is recorded before the failure, and it is the lookup.
                var lookup = Assert.Single(recorder.Statements);
                Assert.Contains("ActiveTo IS NULL OR ActiveTo > GETDATE()", lookup);
                // There is no lower bound on ActiveFrom, so entries that start later still count.
                Assert.DoesNotContain("ActiveFrom < GETDATE()", lookup);
            }
        }

        [Fact]
        public void A_party_is_out_of_office_from_its_start_to_its_end_both_included()
        {
            var start = new DateTime(2026, 3, 2, 8, 0, 0);
            var end = new DateTime(2026, 3, 5, 16, 0, 0);
            var party = new EsdhParty { OutOfOfficeEnabled = true, OutOfOfficeStartDate = start, OutOfOfficeEndDate = end };

            // One second either side of the period is outside; the start and end instants
            // themselves are inside.
            Assert.False(party.IsOutOfOffice(start.AddSeconds(-1)));
            Assert.True(party.IsOutOfOffice(start));
            Assert.True(party.IsOutOfOffice(end));
            Assert.False(party.IsOutOfOffice(end.AddSeconds(1)));

            party.OutOfOfficeStartDate = party.OutOfOfficeEndDate = null; // open at both ends
            Assert.True(party.IsOutOfOffice(end.AddYears(1)));
            // The enabled flag overrides the dates, even an open period.
            party.OutOfOfficeEnabled = false;
            Assert.False(party.IsOutOfOffice(start));
        }
    }
}
