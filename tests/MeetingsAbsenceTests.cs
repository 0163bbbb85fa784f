/*
 * Tests the meeting planner and the absence reporter with the seeded accounts of the "regenboog"
 * school. AddRound adds an open round for group 1 with two back-to-back 15-minute slots and one
 * meeting each for carers 3 and 4; the tests then sign in as a carer, a teacher or an account with
 * both roles and drive the lists, pickers and forms through the fixture. To act as another user in
 * the meantime, a test changes the store's objects directly, and its assertions check both the
 * view models and the store. Links removed for a test are put back, so later tests in the shared
 * store still have them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ralvavik.Belnetix.ViewModels;
using Ralvavik.Belnetix.ViewModels.AbsenceReporter;
using Ralvavik.Belnetix.ViewModels.Common;
using Ralvavik.Belnetix.ViewModels.MeetingPlanner;
using Ralvavik.Belnetix.Views;
using Ralvavik.Belnetix.Views.AbsenceReporter;
using Ralvavik.Belnetix.Views.MeetingPlanner;
using Ralvavik.Belnetix.Views.Timeline;
using StandIn.Server;
using Xamarin.Forms;
using Xunit;

namespace Ralvavik.Belnetix.Tests
{
    [Collection("App")]
    public class MeetingsAbsenceTests
    {
        private readonly AppFixture _fixture;

        public MeetingsAbsenceTests(AppFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>An open round of Groep 3A (anna) with two slots and a meeting for piet (Lotte) and marie (Daan).</summary>
        private MeetingRound AddRound()
        {
            var store = _fixture.Store;
            // The slots start at 14:00 UTC twenty days ahead, after the registration window
            // closes; that window opened a day ago, so the round is open now.
            var start = DateTime.UtcNow.Date.AddDays(20).AddHours(14);
            var round = new MeetingRound { Id = store.NextId(), TenantId = 1, GroupId = 1, CreatorId = 2, RegistrationStartDate = DateTime.UtcNow.AddDays(-1), RegistrationEndDate = DateTime.UtcNow.AddDays(10) };
            // The id in the name and in the location makes this round's rows unique among rounds
            // other tests have added.
            round.Name = "Round " + round.Id;
            for (var i = 0; i < 2; i++)
            {
                // With i at 0 and 1 the slots run from 14:00 to 14:15 and from 14:15 to 14:30.
                round.Slots.Add(new MeetingSlot { Id = store.NextId(), TeacherId = 2, Location = "Room " + round.Id, StartDate = start.AddMinutes(15 * i), EndDate = start.AddMinutes(15 * i + 15) });
            }

            // Carer 3 (piet) meets about pupil 5 (Lotte) and carer 4 (marie) about pupil 6 (Daan);
            // the absence tests rely on the same ids.
            round.Meetings.Add(new Meeting { Id = store.NextId(), CarerId = 3, PupilId = 5 });
            round.Meetings.Add(new Meeting { Id = store.NextId(), CarerId = 4, PupilId = 6 });
            store.MeetingRounds.Add(round);
            return round;
        }

        private async Task<MeetingPlannerListViewModel> OpenMeetingsAsync(string user, string password, bool parent = true)
        {
            await _fixture.SignInAsync("regenboog", user, password, parent);
            await _fixture.OpenFromMenuAsync(typeof(MeetingPlannerListView));
            var list = _fixture.ViewModel<MeetingPlannerListViewModel>();
            // Waits until the list has loaded and knows which role to show.
            await _fixture.Until(() => list.IsNotBusy && (list.ShowCarer || list.ShowTeacher));
            return list;
        }

        /// <summary>Opens the slot choice for the meeting and taps the slot, as the carer does.</summary>
        private async Task PickSlotAsync(MeetingPlannerListViewModel list, long meetingId, long slotId)
        {
            await _fixture.Run(list.OpenSelectionModalCommand, list.CarerMeetings.Single(m => m.Id == meetingId));
            await _fixture.Until(() => _fixture.Top is SelectionModalView);
            var modal = _fixture.ViewModel<SelectionModalViewModel>();
            // A slot is one choice, so SaveCommand with the item both picks it and closes the
            // modal; the wait covers the save and the list's reload.
            await _fixture.Run(modal.SaveCommand, modal.Items.Single(i => i.Value == slotId.ToString()));
            await _fixture.Until(() => list.IsNotBusy && _fixture.Top is MeetingPlannerListView);
        }

        [Fact]
        public async Task A_carer_takes_a_slot_and_clears_it()
        {
            var round = AddRound();
            var meeting = round.Meetings[0];
            var list = await OpenMeetingsAsync("piet", "Carer123!");

            Assert.False(list.IsTeacherAndCarer);
            Assert.False(list.NoCarerMeetings);
            Assert.Equal(2, list.CarerMeetings.Single(m => m.Id == meeting.Id).Slots.Count);

            await PickSlotAsync(list, meeting.Id, round.Slots[1].Id);

            var row = list.CarerMeetings.Single(m => m.Id == meeting.Id);
            Assert.True(row.HasSlotId);
            Assert.Contains("Room " + round.Id, row.SelectedSlot.SlotDescription);
            // The pick is written to the store's meeting; resetting it clears SlotId to null
            // again.
            Assert.Equal(round.Slots[1].Id, meeting.SlotId);

            await _fixture.Run(list.ResetCarerMeetingSlotCommand, row);

            Assert.False(list.CarerMeetings.Single(m => m.Id == meeting.Id).HasSlotId);
            Assert.Null(meeting.SlotId);
        }

        [Fact]
        public async Task A_slot_taken_by_one_carer_cannot_be_taken_by_another()
        {
            var round = AddRound();
            var list = await OpenMeetingsAsync("marie", "Carer123!");
            // The modal is opened before the first slot is taken, so it still offers that slot.
            await _fixture.Run(list.OpenSelectionModalCommand, list.CarerMeetings.Single(m => m.Id == round.Meetings[1].Id));
            await _fixture.Until(() => _fixture.Top is SelectionModalView);
            var modal = _fixture.ViewModel<SelectionModalViewModel>();

            // Meanwhile piet takes the first slot on his phone.
            round.Meetings[0].SlotId = round.Slots[0].Id;
            // Saving the slot taken meanwhile is refused: marie's meeting stays without a slot and
            // piet's keeps it.
            await _fixture.Run(modal.SaveCommand, modal.Items.Single(i => i.Value == round.Slots[0].Id.ToString()));
            await _fixture.Until(() => list.IsNotBusy && _fixture.Top is MeetingPlannerListView);

            Assert.False(list.CarerMeetings.Single(m => m.Id == round.Meetings[1].Id).HasSlotId);
            Assert.Null(round.Meetings[1].SlotId);
            Assert.Equal(round.Slots[0].Id, round.Meetings[0].SlotId);

            // Opened again, the list no longer offers the taken slot.
            list = await OpenMeetingsAsync("marie", "Carer123!");
            // After a fresh load only the second slot is offered.
            Assert.Equal(new[] { round.Slots[1].Id }, list.CarerMeetings.Single(m => m.Id == round.Meetings[1].Id).Slots.Select(s => s.Id));
        }

        [Fact]
        public async Task A_meeting_list_left_open_under_an_account_switch_leaves_the_other_accounts_pick_alone()
        {
            var round = AddRound();
            await _fixture.SignInAsync("regenboog", "piet", "Carer123!");
            await _fixture.Until(() => _fixture.Top is TimelineView);
            await _fixture.AddSecondAccountAsync("regenboog", "marie");
            // This list is opened under the account active after adding the second one, and it is
            // left open while the accounts are switched.
            await _fixture.OpenFromMenuAsync(typeof(MeetingPlannerListView));

            // Switches to the account that is not current and waits until the menu shows Piet
            // Jansen, so the next list belongs to piet.
            await _fixture.Run(_fixture.Menu.AccountItemSelectedCommand, _fixture.Menu.AccountsMenuItems.Single(a => !a.IsCurrentAccount));
            await _fixture.Until(() => _fixture.Top is TimelineView && _fixture.Menu.UserNameAndSurname == "Piet Jansen");
            await _fixture.OpenFromMenuAsync(typeof(MeetingPlannerListView));
            var list = _fixture.ViewModel<MeetingPlannerListViewModel>();
            await _fixture.Until(() => list.IsNotBusy && list.ShowCarer);
            await PickSlotAsync(list, round.Meetings[0].Id, round.Slots[0].Id);

            Assert.True(list.CarerMeetings.Single(m => m.Id == round.Meetings[0].Id).HasSlotId);
            Assert.Equal(round.Slots[0].Id, round.Meetings[0].SlotId);
            // The pick is written to piet's meeting only; marie's meeting still has no slot.
            Assert.Null(round.Meetings[1].SlotId);
        }

        [Fact]
        public async Task A_teacher_opens_a_round_and_a_slot_date()
        {
            var round = AddRound();
            // The first slot is booked for Lotte's meeting and the second is locked.
            round.Meetings[0].SlotId = round.Slots[0].Id;
            round.Slots[1].IsLocked = true;
            var list = await OpenMeetingsAsync("anna", "Teacher123!", false);

            Assert.False(list.ShowCarer);
            // ItemTappedCommand opens the round set in SelectedItem, so that must be set first.
            list.SelectedItem = list.TeacherRounds.Single(r => r.Id == round.Id);
            await _fixture.Run(list.ItemTappedCommand);
            await _fixture.Until(() => _fixture.Top is MeetingPlannerDetailView && _fixture.ViewModel<MeetingPlannerDetailViewModel>().SlotDates.Any());

            var detail = _fixture.ViewModel<MeetingPlannerDetailViewModel>();
            Assert.Equal(round.Name, _fixture.Top.Title);
            // Both slots fall on the same date, so the detail shows exactly one slot date.
            var date = Assert.Single(detail.SlotDates);
            // Count is text; only its ends are checked, 1 at the start and 2 at the end, so the
            // wording in between can change.
            Assert.StartsWith("1 ", date.Count);
            Assert.EndsWith(" 2", date.Count);

            await _fixture.Run(detail.GoToSlotDateCommand, date);
            await _fixture.Until(() => _fixture.Top is MeetingPlannerSlotDateView);

            var slotDate = _fixture.ViewModel<MeetingPlannerSlotDateViewModel>();
            Assert.Equal(round.Name, slotDate.Title);
            // A booked slot shows the pupil's name as its status and a locked one shows Blocked;
            // both slots belong to the round's teacher.
            Assert.Equal(new[] { "Lotte Jansen", "Blocked" }, slotDate.SlotDate.Slots.Select(s => s.Status));
            Assert.All(slotDate.SlotDate.Slots, s => Assert.Equal("Anna de Vries", s.TeacherFullName));
        }

        [Fact]
        public async Task A_user_with_both_roles_toggles_between_teacher_and_carer_lists()
        {
            var list = await OpenMeetingsAsync("sophie", "Teacher123!", false);

            // For an account with both roles the meeting list starts on the teacher's rounds; the
            // switch moves it to the carer list, which has no meetings for her.
            Assert.True(list.IsTeacherAndCarer);
            Assert.True(list.ShowTeacher);
            Assert.Contains(list.TeacherRounds, r => r.Name == "Gesprekken Leesclub");

            await _fixture.Run(list.SwitchListCommand);

            Assert.True(list.ShowCarer);
            Assert.False(list.ShowTeacher);
            Assert.True(list.NoCarerMeetings);

            await _fixture.OpenFromMenuAsync(typeof(AbsenceReporterListView));
            var absences = _fixture.ViewModel<AbsenceReporterListViewModel>();
            await _fixture.Until(() => absences.IsNotBusy && absences.IsTeacherAndCarer);
            // The absence list of such an account starts on her students' list; the switch moves
            // it to her children's list, which includes Lotte.
            Assert.False(absences.IsRequestFromCarer);

            await _fixture.Run(absences.SwitchListCommand);

            Assert.True(absences.IsRequestFromCarer);
            Assert.Contains(absences.Absences, a => a.StudentFullName == "Lotte Jansen");
        }

        /// <summary>The texts of the buttons the page shows.</summary>
        private List<string> Buttons()
        {
            // Same tree walk as in Pick; only the visible buttons of the page on top count.
            IEnumerable<Element> All(Element element) => element.LogicalChildren.SelectMany(c => new[] { c }.Concat(All(c)));
            return All(_fixture.Top).OfType<Button>().Where(b => b.IsVisible).Select(b => b.Text).ToList();
        }

        [Fact]
        public async Task A_user_with_both_roles_sees_the_switch_and_report_buttons_of_the_absence_list_shown()
        {
            async Task<AbsenceReporterListViewModel> OpenAbsencesAsync()
            {
                await _fixture.SignInAsync("regenboog", "sophie", "Teacher123!", false);
                await _fixture.OpenFromMenuAsync(typeof(AbsenceReporterListView));
                var absences = _fixture.ViewModel<AbsenceReporterListViewModel>();
                await _fixture.Until(() => absences.IsNotBusy && absences.IsTeacherAndCarer);
                return absences;
            }

            // With her child out of school, Sophie has no one to report on her children's list.
            var link = _fixture.Store.ChildLinks.Single(l => l.CarerId == 40);
            _fixture.Store.ChildLinks.Remove(link);
            try
            {
                var students = await OpenAbsencesAsync();
                // Her students' list offers "Report absence"; her children's list, with no child
                // linked, offers only the switch back, "MyStudents".
                Assert.Contains("Report absence", Buttons());
                await _fixture.Run(students.SwitchListCommand);
                Assert.Contains("MyStudents", Buttons());
                Assert.DoesNotContain("Report absence", Buttons());
            }
            finally
            {
                _fixture.Store.ChildLinks.Add(link);
            }

            // Back from a report on her children's list, the switch offers her students' list.
            var list = await OpenAbsencesAsync();
            await _fixture.Run(list.SwitchListCommand);
            await _fixture.Run(list.OpenCreateNewAbsenceCommand);
            // Waits until the create form has loaded its children, so the picker below has Lotte
            // to offer.
            await _fixture.Until(() => _fixture.Top is AbsenceReporterCreateView && _fixture.ViewModel<AbsenceReporterCreateViewModel>().Children.Count > 1);
            var create = _fixture.ViewModel<AbsenceReporterCreateViewModel>();
            create.Reason = "Griep";
            await _fixture.Run(create.OpenSelectionModalCommand);
            var modal = _fixture.ViewModel<SelectionModalViewModel>();
            await _fixture.Run(modal.SaveCommand, modal.Items.Single(i => i.DisplayText == "Lotte Jansen"));
            await _fixture.Run(modal.SaveCommand);
            await _fixture.Until(() => create.HasSelectedChildren);
            await _fixture.Run(create.SendAbsenceCommand);
            await _fixture.Until(() => _fixture.Top is AbsenceReporterListView && _fixture.ViewModel<AbsenceReporterListViewModel>().IsNotBusy);

            // After the report the list comes back on her children's list, and the switch still
            // offers her students' list.
            Assert.True(_fixture.ViewModel<AbsenceReporterListViewModel>().IsRequestFromCarer);
            Assert.Contains("MyStudents", Buttons());
        }

        [Fact]
        public async Task A_carer_reports_an_absence_and_the_teacher_sees_it()
        {
            // The Guid makes the reason unique, so the checks below find only this test's absence.
            var reason = "Dentist " + Guid.NewGuid().ToString("N");
            var count = _fixture.Store.Absences.Count;
            await _fixture.SignInAsync("regenboog", "piet", "Carer123!");
            await _fixture.OpenFromMenuAsync(typeof(AbsenceReporterListView));
            var list = _fixture.ViewModel<AbsenceReporterListViewModel>();
            await _fixture.Until(() => list.IsNotBusy && list.CanCreateAbsence);

            await _fixture.Run(list.OpenCreateNewAbsenceCommand);
            await _fixture.Until(() => _fixture.Top is AbsenceReporterCreateView && _fixture.ViewModel<AbsenceReporterCreateViewModel>().Children.Count > 1);
            var create = _fixture.ViewModel<AbsenceReporterCreateViewModel>();
            create.Reason = reason;

            await _fixture.Run(create.SendAbsenceCommand);

            // Sending without a child gives the validation text, and no absence is added to the
            // store.
            Assert.True(_fixture.Saw("Choose who is absent."));
            Assert.Equal(count, _fixture.Store.Absences.Count);

            await _fixture.Run(create.OpenSelectionModalCommand);
            await _fixture.Until(() => _fixture.Top is SelectionModalView);
            var modal = _fixture.ViewModel<SelectionModalViewModel>();
            await _fixture.Run(modal.SaveCommand, modal.Items.Single(i => i.DisplayText == "Lotte Jansen"));
            await _fixture.Run(modal.SaveCommand);
            await _fixture.Until(() => create.HasSelectedChildren);

            // Lotte's link is gone meanwhile: the server refuses the report and the form stays.
            var link = _fixture.Store.ChildLinks.Single(l => l.CarerId == 3 && l.PupilId == 5);
            // The link is put back right after the send, so the retry below and later tests still
            // have it.
            _fixture.Store.ChildLinks.Remove(link);
            await _fixture.Run(create.SendAbsenceCommand);
            _fixture.Store.ChildLinks.Add(link);
            // The server's refusal is shown, no success is logged, and the form stays on top with
            // its input.
            Assert.True(_fixture.Saw("You cannot report an absence for this pupil."));
            Assert.False(_fixture.Saw("AbsenceReportedSucceed"));
            Assert.IsType<AbsenceReporterCreateView>(_fixture.Top);

            await _fixture.Run(create.SendAbsenceCommand);
            await _fixture.Until(() => _fixture.Top is AbsenceReporterListView && _fixture.ViewModel<AbsenceReporterListViewModel>().IsNotBusy);

            Assert.Contains(_fixture.ViewModel<AbsenceReporterListViewModel>().Absences, a => a.Description == reason && a.StudentFullName == "Lotte Jansen");
            // Exactly one absence is stored, for pupil 5 and reported by carer 3.
            Assert.Single(_fixture.Store.Absences, a => a.Description == reason && a.PupilId == 5 && a.ReporterId == 3);

            await _fixture.SignInAsync("regenboog", "anna", "Teacher123!", false);
            await _fixture.OpenFromMenuAsync(typeof(AbsenceReporterListView));
            list = _fixture.ViewModel<AbsenceReporterListViewModel>();
            // The teacher's list starts on her students, where piet's report for Lotte appears.
            await _fixture.Until(() => list.IsNotBusy && list.HasAbsences);

            Assert.False(list.IsRequestFromCarer);
            Assert.Contains(list.Absences, a => a.Description == reason && a.StudentFullName == "Lotte Jansen");
        }

        [Fact]
        public async Task A_teacher_picks_a_whole_group_of_pupils_reopens_the_picker_and_reports_the_absence()
        {
            var reason = "Fever " + Guid.NewGuid().ToString("N");
            await _fixture.SignInAsync("regenboog", "anna", "Teacher123!", false);
            await _fixture.OpenFromMenuAsync(typeof(AbsenceReporterListView));
            var list = _fixture.ViewModel<AbsenceReporterListViewModel>();
            await _fixture.Until(() => list.IsNotBusy && list.CanCreateAbsence);
            await _fixture.Run(list.OpenCreateNewAbsenceCommand);
            await _fixture.Until(() => _fixture.Top is AbsenceReporterCreateView && _fixture.ViewModel<AbsenceReporterCreateViewModel>().IsNotBusy);
            var create = _fixture.ViewModel<AbsenceReporterCreateViewModel>();
            create.Reason = reason;

            await _fixture.Run(create.OpenSelectionModalCommand);
            var picker = _fixture.ViewModel<TreeSelectionModalViewModel>();
            // Groep 5B has one pupil, Daan, and marking that one item picks him.
            picker.Items.Single(g => g.DisplayText == "Groep 5B").Items.Single().ModelIsSelected = true;
            await _fixture.Run(picker.SaveCommand);
            await _fixture.Until(() => create.HasSelectedChildren);

            await _fixture.Run(create.OpenSelectionModalCommand);
            picker = _fixture.ViewModel<TreeSelectionModalViewModel>();
            // Reopening the picker shows the earlier pick still selected; saving it unchanged
            // keeps Daan, and the report is stored for pupil 6 with reporter 2.
            Assert.True(picker.Items.Single(g => g.DisplayText == "Groep 5B").Items.Single(c => c.DisplayText == "Daan Bakker").ModelIsSelected);
            await _fixture.Run(picker.SaveCommand);
            await _fixture.Run(create.SendAbsenceCommand);
            Assert.Single(_fixture.Store.Absences, a => a.Description == reason && a.PupilId == 6 && a.ReporterId == 2);
        }

        [Fact]
        public async Task The_absence_list_comes_ten_at_a_time()
        {
            var store = _fixture.Store;
            // Other tests may already have added absences for pupil 5, so this adds only enough to
            // reach 13; total holds the real count.
            while (store.Absences.Count(a => a.PupilId == 5) < 13)
            {
                store.Absences.Add(new Absence { Id = store.NextId(), TenantId = 1, PupilId = 5, ReporterId = 3, Description = "Earlier", AbsenceStartDate = new DateTime(2026, 1, 5, 22, 59, 59, DateTimeKind.Utc), CreationTime = DateTime.UtcNow });
            }

            var total = store.Absences.Count(a => a.PupilId == 5);
            await _fixture.SignInAsync("regenboog", "piet", "Carer123!");
            await _fixture.OpenFromMenuAsync(typeof(AbsenceReporterListView));
            var list = _fixture.ViewModel<AbsenceReporterListViewModel>();
            await _fixture.Until(() => list.IsNotBusy && list.HasAbsences);

            // The first load brings ten absences, and CanLoadMore is true because there are more.
            Assert.Equal(10, list.Absences.Count);
            Assert.True(list.CanLoadMore);

            await _fixture.Run(list.LoadMoreCommand);

            // LoadMore brings at most ten more, for example 13 in all when total is 13, with no id
            // repeated across the two pages; CanLoadMore stays true only if more than 20 exist.
            Assert.Equal(Math.Min(total, 20), list.Absences.Count);
            Assert.Equal(list.Absences.Count, list.Absences.Select(a => a.Id).Distinct().Count());
            Assert.Equal(total > 20, list.CanLoadMore);
        }
    }
}
