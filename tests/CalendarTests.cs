/*
 * Drives the calendar screens end to end for the "regenboog" school, with the process time zone
 * set to Europe/Amsterdam so that the UTC times in the fixture's store differ from the local times
 * the user sees and types. Events are put straight into the store in UTC, then checked against
 * what the text screen prints and what the create or edit form holds, in local time. Each test
 * signs in, opens the calendar from the menu and waits until the list has loaded before it acts.
 * The constructor sets TZ and Dispose restores it, both times clearing TimeZoneInfo's cache so the
 * change takes effect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ralvavik.Belnetix.ViewModels;
using Ralvavik.Belnetix.ViewModels.Calendar;
using Ralvavik.Belnetix.Views.Calendar;
using StandIn;
using StandIn.Platform;
using StandIn.Server;
using Xamarin.Essentials;
using Xunit;

namespace Ralvavik.Belnetix.Tests
{
    /// <summary>
    /// Runs in a zone an hour off UTC, so that the server's UTC times and what the user entered
    /// differ as on a phone in the Netherlands.
    /// </summary>
    [Collection("App")]
    public class CalendarTests : IDisposable
    {
        private readonly AppFixture _fixture;
        /// <summary>
        /// Read when the field is initialised, before the constructor overwrites TZ, so Dispose can
        /// put back the zone the process started with; if TZ was unset this is null, and setting it
        /// back to null removes the variable again.
        /// </summary>
        private readonly string _zone = Environment.GetEnvironmentVariable("TZ");

        public CalendarTests(AppFixture fixture)
        {
            _fixture = fixture;
            Environment.SetEnvironmentVariable("TZ", "Europe/Amsterdam");
            // TimeZoneInfo.Local is cached, so without this the conversions below would still use
            // the zone the process had before TZ changed.
            TimeZoneInfo.ClearCachedData();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TZ", _zone);
            TimeZoneInfo.ClearCachedData();
        }

        /// <summary>A local time on the given day of this month.</summary>
        private static DateTime ThisMonth(int day, int hour, int minute)
        {
            // Kind is Local so that ToUniversalTime converts from the test zone; for example
            // ThisMonth(12, 9, 15) becomes 08:15 UTC in winter and 07:15 UTC in summer. The tests
            // only use days up to 15, so every month has them.
            return new DateTime(DateTime.Now.Year, DateTime.Now.Month, day, hour, minute, 0, DateTimeKind.Local);
        }

        /// <summary>The page as the text screen prints it.</summary>
        private static string Shown()
        {
            // TextScreen is given no input and a StringWriter for output; Print and Ask are saved
            // here and put back after Show so that whatever the screen sets them to does not
            // outlast this call.
            var (print, ask) = (Screen.Print, Screen.Ask);
            var writer = new StringWriter();
            new TextScreen(TextReader.Null, writer).Show();
            (Screen.Print, Screen.Ask) = (print, ask);
            return writer.ToString();
        }

        /// <summary>
        /// Waits for the timeline first, so the menu is opened only once sign-in has landed, and
        /// returns only when Events is non-null, which is when the list has loaded.
        /// </summary>
        private async Task<CalendarListViewModel> OpenCalendarAsync(string user, string password, bool parent)
        {
            await _fixture.SignInAsync("regenboog", user, password, parent);
            await _fixture.Until(() => _fixture.Top is Views.Timeline.TimelineView);
            await _fixture.OpenFromMenuAsync(typeof(CalendarListView));
            var list = _fixture.ViewModel<CalendarListViewModel>();
            await _fixture.Until(() => list.Events != null);
            return list;
        }

        private CalendarEvent AddEvent(string title, DateTime start, params long[] groupIds)
        {
            // The event lasts two hours and both ends are stored in UTC; a start of 17:30 local
            // gives an end of 19:30 local, each converted to UTC. It always belongs to tenant 1,
            // and its groups are the ids passed in.
            var e = new CalendarEvent { Id = _fixture.Store.NextId(), TenantId = 1, Title = title, StartDate = start.ToUniversalTime(), EndDate = start.AddHours(2).ToUniversalTime(), GroupIds = groupIds.ToList() };
            _fixture.Store.CalendarEvents.Add(e);
            return e;
        }

        [Fact]
        public async Task A_parent_sees_the_events_of_his_groups_in_local_time_and_an_events_groups()
        {
            var start = ThisMonth(10, 17, 30);
            // The random six-character suffix keeps the title unique in the shared store, so the
            // Contains and DoesNotContain checks match only this test's events.
            var shared = AddEvent("Sinterklaasfeest " + Guid.NewGuid().ToString("N")[..6], start, 1, 2);
            var other = AddEvent("Zwemles 5B " + Guid.NewGuid().ToString("N")[..6], start, 2);

            var list = await OpenCalendarAsync("piet", "Carer123!", true);

            var screen = Shown();
            // The expected row holds the title, then the start and the end in the local "g"
            // format, then the groups button, which proves that the UTC times are shown converted
            // back to local time.
            Assert.Contains(shared.Title + " | " + start.ToString("g") + " | " + start.AddHours(2).ToString("g") + " | [button Groups]", screen);
            // The event only in group 2 is left out, so the list shows only events in the
            // signed-in parent's groups; the shared event is shown because it is also in group 1.
            Assert.DoesNotContain(other.Title, screen);

            await _fixture.Run(list.OpenGroupListCommand, list.Events.Single(e => e.Id == shared.Id));
            var groups = _fixture.ViewModel<CalendarGroupListModalViewModel>();
            Assert.IsType<CalendarGroupListModalView>(_fixture.Top);
            // The modal lists every group of the event, here groups 1 and 2, and not only the
            // groups the parent belongs to.
            Assert.Equal(new[] { "Groep 3A", "Groep 5B" }, groups.Groups.Select(g => g.Name));
        }

        [Fact]
        public async Task A_teacher_creates_edits_and_deletes_an_event_and_its_times_survive_the_round_trip()
        {
            var list = await OpenCalendarAsync("anna", "Teacher123!", false);
            await _fixture.Run(list.OpenCreateEventPageCommand);
            await _fixture.Until(() => _fixture.Top is CalendarCreateOrEditView);
            var form = _fixture.ViewModel<CalendarCreateOrEditViewModel>();
            var title = "Voorleesochtend " + Guid.NewGuid().ToString("N")[..6];
            form.EventModel.Title = title;
            // Date and time of day are separate fields; the dates are local midnights, and the
            // times are added to them when the event is saved.
            form.EventModel.EventStartDate = ThisMonth(12, 0, 0);
            form.EventModel.EventStartTime = new TimeSpan(9, 15, 0);
            form.EventModel.EventEndDate = ThisMonth(12, 0, 0);
            form.EventModel.EventEndTime = new TimeSpan(10, 45, 0);

            await _fixture.Run(form.OpenSelectionModalCommand);
            var selection = _fixture.ViewModel<SelectionModalViewModel>();
            // Called with an item, SaveCommand picks it; the second call, without one, confirms
            // the pick, as the assertion on SelectedGroups shows.
            await _fixture.Run(selection.SaveCommand, selection.Items.Single(i => i.DisplayText == "Schoolkoor"));
            await _fixture.Run(selection.SaveCommand);
            Assert.Equal(new[] { "Schoolkoor" }, form.SelectedGroups.Select(g => g.Name));

            await _fixture.Run(form.CreateEventCommand);
            await _fixture.Until(() => _fixture.Top is CalendarListView && _fixture.ViewModel<CalendarListViewModel>().Events != null);
            Assert.True(_fixture.Saw("CalendarItemSuccessfullyCreated"));
            var stored = _fixture.Store.CalendarEvents.Single(e => e.Title == title);
            // The stored start is the UTC form of 09:15 local on the 12th, and the group
            // "Schoolkoor" is stored as id 4.
            Assert.Equal(ThisMonth(12, 9, 15).ToUniversalTime(), stored.StartDate);
            Assert.Equal(new List<long> { 4 }, stored.GroupIds);
            Assert.Contains(title + " | " + ThisMonth(12, 9, 15).ToString("g") + " | " + ThisMonth(12, 10, 45).ToString("g"), Shown());

            list = _fixture.ViewModel<CalendarListViewModel>();
            await _fixture.Run(list.OpenEditEventPageCommand, list.Events.Single(e => e.Id == stored.Id));
            // Waits for IsEdit and for IsBusy to clear, so the checks below read the fields loaded
            // from the server and not the form's defaults.
            await _fixture.Until(() => _fixture.Top is CalendarCreateOrEditView && _fixture.ViewModel<CalendarCreateOrEditViewModel>().IsEdit && !_fixture.ViewModel<CalendarCreateOrEditViewModel>().IsBusy);
            form = _fixture.ViewModel<CalendarCreateOrEditViewModel>();
            // Opening the edit form splits the UTC start back into a local midnight date and a
            // local time of day.
            Assert.Equal(ThisMonth(12, 0, 0), form.EventModel.EventStartDate);
            Assert.Equal(new TimeSpan(9, 15, 0), form.EventModel.EventStartTime);
            Assert.Equal(new TimeSpan(10, 45, 0), form.EventModel.EventEndTime);
            Assert.Equal(new[] { "Schoolkoor" }, form.SelectedGroups.Select(g => g.Name));

            // Only the end time changes; CreateEventCommand saves the edit. The start must keep
            // its UTC value, so the round trip must not shift it by the zone offset.
            form.EventModel.EventEndTime = new TimeSpan(11, 30, 0);
            await _fixture.Run(form.CreateEventCommand);
            await _fixture.Until(() => _fixture.Top is CalendarListView);
            Assert.Equal(ThisMonth(12, 11, 30).ToUniversalTime(), stored.EndDate);
            Assert.Equal(ThisMonth(12, 9, 15).ToUniversalTime(), stored.StartDate);

            list = _fixture.ViewModel<CalendarListViewModel>();
            await _fixture.Until(() => list.Events != null);
            await _fixture.Run(list.OpenEditEventPageCommand, list.Events.Single(e => e.Id == stored.Id));
            await _fixture.Until(() => _fixture.Top is CalendarCreateOrEditView && !_fixture.ViewModel<CalendarCreateOrEditViewModel>().IsBusy);
            form = _fixture.ViewModel<CalendarCreateOrEditViewModel>();
            // "Cancel" declines the delete confirm, and the event staying in the store proves that
            // nothing was deleted; the next call confirms with "Ok".
            _fixture.Answers.Enqueue("Cancel");
            await _fixture.Run(form.DeleteEventCommand);
            Assert.Contains(stored, _fixture.Store.CalendarEvents);
            _fixture.Answers.Enqueue("Ok");
            await _fixture.Run(form.DeleteEventCommand);
            await _fixture.Until(() => _fixture.Top is CalendarListView);
            Assert.DoesNotContain(stored, _fixture.Store.CalendarEvents);
        }

        [Fact]
        public async Task After_saving_an_event_the_new_list_alone_answers_the_group_filter()
        {
            var list = await OpenCalendarAsync("anna", "Teacher123!", false);
            await _fixture.Run(list.OpenCreateEventPageCommand);
            await _fixture.Until(() => _fixture.Top is CalendarCreateOrEditView);
            var form = _fixture.ViewModel<CalendarCreateOrEditViewModel>();
            // Waits until the form is no longer busy, so the group picker is opened only after the
            // form has finished loading.
            await _fixture.Until(() => !form.IsBusy);
            form.EventModel.Title = "Ouderavond " + Guid.NewGuid().ToString("N")[..6];
            await _fixture.Run(form.OpenSelectionModalCommand);
            var selection = _fixture.ViewModel<SelectionModalViewModel>();
            await _fixture.Run(selection.SaveCommand, selection.Items.Single(i => i.DisplayText == "Groep 3A"));
            await _fixture.Run(selection.SaveCommand);

            // A group the first list never loaded, made while the form was open.
            var group = new Group { Id = _fixture.Store.NextId(), TenantId = 1, Name = "Leesclub " + Guid.NewGuid().ToString("N")[..6], Members = { [2] = "Teacher" } };
            _fixture.Store.Groups.Add(group);
            var own = AddEvent("Leesmiddag", ThisMonth(15, 13, 0), group.Id);
            await _fixture.Run(form.CreateEventCommand);
            // Waits for a list view model different from the first one, so the checks below run
            // against the list that saving the event opened.
            await _fixture.Until(() => _fixture.Top is CalendarListView && _fixture.ViewModel<CalendarListViewModel>() != list && _fixture.ViewModel<CalendarListViewModel>().Events != null);

            list = _fixture.ViewModel<CalendarListViewModel>();
            await _fixture.Run(list.OpenSelectionModalCommand);
            selection = _fixture.ViewModel<SelectionModalViewModel>();
            // Filtering by the new group works only if the new list has loaded the groups afresh;
            // the expected result is this group's one event.
            await _fixture.Run(selection.SaveCommand, selection.Items.Single(i => i.DisplayText == group.Name));
            await _fixture.Until(() => list.IsNotBusy && list.SelectedGroup.DisplayText == group.Name);
            Assert.Equal(new[] { own.Id }, list.Events.Select(e => e.Id));
            // No error may be logged while filtering, so the filter must have been answered by the
            // new list alone.
            Assert.False(_fixture.Saw("[error]"));
        }

        [Fact]
        public async Task An_event_without_groups_or_ending_before_it_starts_is_refused()
        {
            var list = await OpenCalendarAsync("anna", "Teacher123!", false);
            var count = _fixture.Store.CalendarEvents.Count;
            await _fixture.Run(list.OpenCreateEventPageCommand);
            await _fixture.Until(() => _fixture.Top is CalendarCreateOrEditView);
            var form = _fixture.ViewModel<CalendarCreateOrEditViewModel>();
            await _fixture.Until(() => !form.IsBusy);
            form.EventModel.Title = "Foutje";

            // Saving with no group selected gives the NoGroupsSelected alert before any time check
            // runs.
            await _fixture.Run(form.CreateEventCommand);
            Assert.True(_fixture.Saw("[alert] NoGroupsSelected"));

            await _fixture.Run(form.OpenSelectionModalCommand);
            var selection = _fixture.ViewModel<SelectionModalViewModel>();
            await _fixture.Run(selection.SaveCommand, selection.Items.Single(i => i.DisplayText == "Groep 3A"));
            await _fixture.Run(selection.SaveCommand);
            // Both dates keep the form's defaults, so an end at 13:00 falls before the start at
            // 14:00 and must be refused.
            form.EventModel.EventStartTime = new TimeSpan(14, 0, 0);
            form.EventModel.EventEndTime = new TimeSpan(13, 0, 0);
            await _fixture.Run(form.CreateEventCommand);

            // After the refusal the form stays on top and the store holds as many events as
            // before.
            Assert.True(_fixture.Saw("The event cannot end before it starts."));
            Assert.IsType<CalendarCreateOrEditView>(_fixture.Top);
            Assert.Equal(count, _fixture.Store.CalendarEvents.Count);
        }

        [Fact]
        public async Task The_sync_url_is_copied_and_renewed_to_a_new_one_only_after_the_confirm()
        {
            var list = await OpenCalendarAsync("anna", "Teacher123!", false);
            var anna = _fixture.Store.Users.Single(u => u.TenantId == 1 && u.UserName == "anna");

            // Opening the URL modal copies the sync URL to the clipboard; the wait for IsBusy to
            // clear makes sure the copy has happened.
            await _fixture.Run(list.GetCalendarUrlCommand);
            await _fixture.Until(() => _fixture.Top is CalendarURLModalView && !_fixture.ViewModel<CalendarURLModalViewModel>().IsBusy);
            var url = await Clipboard.GetTextAsync();
            // The URL ends with the user's calendar token followed by ".ics".
            Assert.EndsWith("calendar/" + anna.CalendarToken + ".ics", url);
            Assert.True(_fixture.Saw("[toast] CopiedUrlToClipboard"));

            var modal = _fixture.ViewModel<CalendarURLModalViewModel>();
            // With "Cancel" the confirm is declined, so the clipboard keeps the old URL and the
            // user's token in the store stays the same.
            _fixture.Answers.Enqueue("Cancel");
            await _fixture.Run(modal.RefreshCalendarSyncUrlCommand);
            Assert.Equal(url, await Clipboard.GetTextAsync());
            Assert.EndsWith(anna.CalendarToken + ".ics", url);

            _fixture.Answers.Enqueue("Ok");
            // With "Ok" the token is renewed on the same user object in the store, so the new URL
            // differs from the old one and ends with the new token.
            await _fixture.Run(modal.RefreshCalendarSyncUrlCommand);
            var renewed = await Clipboard.GetTextAsync();
            Assert.NotEqual(url, renewed);
            Assert.EndsWith("calendar/" + anna.CalendarToken + ".ics", renewed);
        }
    }
}
