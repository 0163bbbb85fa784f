/*
 * Drives the message screens end to end against the in-memory server store held by the shared
 * AppFixture. Each test seeds messages or files straight into the store and signs in through the
 * fixture. It then runs view-model commands and waits with Until for the page on top or the busy
 * flags to settle. Finally it checks both the view models and the store objects the server
 * changed. Replies to dialogs and pickers are queued in _fixture.Answers before the command that
 * asks for them, because the fixture hands them out in order.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ralvavik.Belnetix.Attachment.Dto;
using Ralvavik.Belnetix.Controls;
using Ralvavik.Belnetix.ViewModels.Messages;
using Ralvavik.Belnetix.Views.Messages;
using Ralvavik.Belnetix.Views.Timeline;
using StandIn.Server;
using Xamarin.Forms;
using Xunit;

namespace Ralvavik.Belnetix.Tests
{
    /// <summary>
    /// Every class in the "App" collection shares one AppFixture, and xUnit runs them one after
    /// another. The store, signed-in user and navigation stack therefore carry over between tests.
    /// That is why titles are made unique and seeded data is never assumed to be the only data.
    /// </summary>
    [Collection("App")]
    public class MessagesTests
    {
        private readonly AppFixture _fixture;

        public MessagesTests(AppFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Appends the first 6 hex characters of a fresh GUID, for example "Rooster" becomes
        /// "Rooster 3f9a1c". Searches and Single lookups by title then match only this test's
        /// messages, even though earlier tests left theirs in the shared store.
        /// </summary>
        private static string Unique(string text) => text + " " + Guid.NewGuid().ToString("N")[..6];

        /// <summary>
        /// Sign-in lands on the timeline first, so the menu is only opened once TimelineView is on
        /// top. The returned view model is whatever the fixture reports for the page now showing.
        /// </summary>
        private async Task<MessageListViewModel> OpenMessagesAsync(string user, string password, bool parent)
        {
            await _fixture.SignInAsync("regenboog", user, password, parent);
            await _fixture.Until(() => _fixture.Top is TimelineView);
            await _fixture.OpenFromMenuAsync(typeof(MessageListView));
            return _fixture.ViewModel<MessageListViewModel>();
        }

        /// <summary>A message from anna (2) to piet (3) and marie (4), as the server holds one.</summary>
        private Message AddMessage(string title, bool readByPiet = false)
        {
            // Ids come from the store's own counter so they never clash with seeded or
            // server-created items. The content wraps the title in a paragraph, which keeps each
            // message recognisable by its title alone.
            var message = new Message { Id = _fixture.Store.NextId(), TenantId = 1, AuthorId = 2, Title = title, Content = "<p>" + title + "</p>", CommentsEnabled = true, CreationTime = DateTime.UtcNow };
            // Only receiver 3 gets a read flag. Receiver 4 always starts unread, which the teacher
            // test relies on when it checks that a new message shows bold.
            message.Receivers.Add(new MessageReceiver { UserId = 3, HasRead = readByPiet });
            message.Receivers.Add(new MessageReceiver { UserId = 4 });
            _fixture.Store.Messages.Add(message);
            return message;
        }

        [Fact]
        public async Task A_parent_pages_through_searched_messages_and_filters_the_unread_ones()
        {
            var topic = Unique("Voorleesweek");
            // With i % 3 != 0 as the read flag, messages 3, 6, 9 and 12 stay unread for receiver 3
            // and the other eight are read. ToList forces all twelve into the store before the
            // list is opened.
            var messages = Enumerable.Range(1, 12).Select(i => AddMessage(topic + " dag " + i, i % 3 != 0)).ToList();
            var list = await OpenMessagesAsync("piet", "Carer123!", true);

            list.SearchQuery = topic;
            await _fixture.Run(list.SearchCommand);
            // Twelve matches but only 10 on the first page: the list pages in tens, so more items
            // remain to be loaded.
            Assert.Equal(10, list.Posts.Count);
            Assert.False(list.AllItemsAreLoaded);

            // One appearing event loads the remaining 2, and the sets are compared sorted because
            // the order of equal-time messages is not fixed.
            await _fixture.Run(list.ItemAppearingCommand);
            Assert.Equal(messages.Select(m => m.Title).OrderBy(t => t), list.Posts.Select(p => p.Title).OrderBy(t => t));
            Assert.True(list.AllItemsAreLoaded);
            // Day 3 is one of the unread ones, so it is bold, while day 1 was read and shows
            // normal text.
            Assert.Equal(FontAttributes.Bold, list.Posts.Single(p => p.Title == topic + " dag 3").IsBold);
            Assert.Equal(FontAttributes.None, list.Posts.Single(p => p.Title == topic + " dag 1").IsBold);

            // Toggling the switch on the page, rather than setting the property, goes through the
            // binding. The wait then needs the flag, the count of 4 unread messages and an idle
            // list together, since the reload is asynchronous.
            _fixture.Top.FindByName<Switch>("UnreadOnlySwitch").IsToggled = true;
            await _fixture.Until(() => list.ShowUnreadMessagesOnly && list.Posts.Count == 4 && list.IsNotBusy);
            Assert.Equal(new[] { 3, 6, 9, 12 }.Select(i => topic + " dag " + i).OrderBy(t => t), list.Posts.Select(p => p.Title).OrderBy(t => t));
        }

        [Fact]
        public async Task A_pull_to_refresh_while_the_next_page_loads_shows_the_first_page_once()
        {
            var topic = Unique("Ouderavond");
            var messages = Enumerable.Range(1, 15).Select(i => AddMessage(topic + " " + i)).ToList();
            // Each message gets a creation time one minute later than the one before it, so
            // message 15 is newest. The expected first page, newest first, is then messages 15
            // down to 6.
            messages.ForEach(m => m.CreationTime = DateTime.UtcNow.AddMinutes(messages.IndexOf(m) + 1));
            var list = await OpenMessagesAsync("piet", "Carer123!", true);
            list.SearchQuery = topic;
            await _fixture.Run(list.SearchCommand);

            // The user pulls the list down while the next page is on its way, and the page arrives
            // before the refresh: the server answers the waiting page and holds the refresh back.
            await _fixture.Store.Lock.WaitAsync();
            // The paging request is started while the test holds the store lock, so its server
            // call blocks. The half-second delay gives it time to reach that point before the lock
            // is released.
            var paging = _fixture.Run(list.ItemAppearingCommand);
            await Task.Delay(500);
            _fixture.Store.Lock.Release();
            // Asking for the lock again right after releasing it queues the test behind the paging
            // call. The refresh issued next therefore waits on the lock until the test lets it go,
            // which fixes the order page-then-refresh.
            var pageAnswered = _fixture.Store.Lock.WaitAsync();
            var refresh = _fixture.Run(list.RefreshCommand);
            await pageAnswered;
            await paging;
            _fixture.Store.Lock.Release();
            await refresh;

            // Only the refreshed first page may remain: exactly ten titles, newest first, with no
            // rows left over from the late page and none doubled.
            Assert.Equal(messages.AsEnumerable().Reverse().Take(10).Select(m => m.Title), list.Posts.Select(p => p.Title));
        }

        [Fact]
        public async Task A_recipient_reads_the_senders_comment_opens_a_file_comments_and_deletes_the_message_for_himself()
        {
            var message = AddMessage(Unique("Rooster"));
            // Four arbitrary bytes stand for the file so that the opened copy can be compared byte
            // for byte.
            var bytes = new byte[] { 1, 2, 3, 4 };
            var file = new UploadedAttachment { Id = _fixture.Store.NextId(), TenantId = 1, UserId = 2, FileId = Files.Add(_fixture.Store, "rooster.pdf", bytes), Filename = "rooster.pdf", FileType = FileType.File, Bytes = bytes.Length };
            _fixture.Store.UploadedAttachments.Add(file);
            message.AttachmentIds.Add(file.Id);
            message.Comments.Add(new MessageComment { Id = _fixture.Store.NextId(), UserId = 2, Text = "Het rooster staat erin.", CreationTime = DateTime.UtcNow });
            // A comment by receiver 4 on a message from author 2. Receiver 3 should not see it, so
            // only the sender's comment is expected in the detail view.
            message.Comments.Add(new MessageComment { Id = _fixture.Store.NextId(), UserId = 4, Text = "Alleen voor Anna.", CreationTime = DateTime.UtcNow });
            var list = await OpenMessagesAsync("piet", "Carer123!", true);

            // The tap command reads SelectedMessage, so it must be set before ItemTappedCommand
            // runs.
            list.SelectedMessage = list.Posts.Single(p => p.Id == message.Id);
            await _fixture.Run(list.ItemTappedCommand);
            await _fixture.Until(() => _fixture.Top is MessageDetailView);
            var detail = _fixture.ViewModel<MessageDetailViewModel>();
            await _fixture.Until(() => detail.Message != null);
            Assert.Equal(message.Title, detail.Message.Title);
            Assert.Equal(new[] { "Het rooster staat erin." }, detail.Comments.Select(c => c.Text));
            // Opening the detail marks receiver 3 as read on the server object itself.
            Assert.True(message.Receiver(3).HasRead);

            await _fixture.Run(detail.ShowRecipients);
            var recipients = _fixture.ViewModel<MessageRecipientModalViewModel>();
            Assert.Equal(new[] { "Piet Jansen", "Marie Bakker" }, recipients.Recipients.Select(r => r.FullName));
            await _fixture.Run(recipients.BackCommand);

            await _fixture.Run(detail.OpenAttachmentCommand, detail.Message.OtherPostAttachments.Single());
            // The fixture records each opened file as a printed line starting with "[open] ".
            // Substring(7) strips those seven characters and leaves the local path whose bytes are
            // checked.
            var opened = _fixture.Printed.Single(p => p.StartsWith("[open] ")).Substring(7);
            Assert.Equal(bytes, File.ReadAllBytes(opened));

            detail.NewComment = "Dank je wel!";
            // The command takes the comment editor from the page as its parameter, so the editor
            // is looked up by name on the page now on top.
            await _fixture.Run(detail.PostCommentCommand, _fixture.Top.FindByName<BorderlessEditor>("CommentEditor"));
            Assert.Equal("Dank je wel!", detail.Comments.Last().Text);
            Assert.Equal("Dank je wel!", message.Comments.Last().Text);

            // Queues the answer to the delete confirmation before the command asks for it.
            _fixture.Answers.Enqueue("yes");
            await _fixture.Run(detail.DeleteMessageCommand);
            await _fixture.Until(() => _fixture.Top is MessageListView);
            await _fixture.Until(() => !_fixture.ViewModel<MessageListViewModel>().IsBusy);
            Assert.DoesNotContain(_fixture.ViewModel<MessageListViewModel>().Posts, p => p.Id == message.Id);
            // Deleting as a recipient only flags that receiver's copy: receiver 3 is marked
            // deleted while receiver 4 still has the message.
            Assert.True(message.Receiver(3).HasDeleted);
            Assert.False(message.Receiver(4).HasDeleted);
        }

        [Fact]
        public async Task A_teacher_writes_to_part_of_a_group_and_a_colleague_with_an_image_and_a_file()
        {
            var title = Unique("Excursie");
            var folder = Directory.CreateTempSubdirectory().FullName;
            var image = Path.Combine(folder, "bos.png");
            var paper = Path.Combine(folder, "paklijst.txt");
            // The file content is a fixed four-byte header. The app only has to accept it as an
            // image file, not render it.
            File.WriteAllBytes(image, new byte[] { 137, 80, 78, 71 });
            File.WriteAllText(paper, "laarzen");
            var list = await OpenMessagesAsync("anna", "Teacher123!", false);

            await _fixture.Run(list.OpenCreateNewMessageCommand);
            await _fixture.Until(() => _fixture.Top is MessageCreateView);
            var create = _fixture.ViewModel<MessageCreateViewModel>();
            // A fresh message has no recipients and cannot be saved, so both flags start false.
            Assert.False(create.HasRecipients);
            Assert.False(create.IsSaveEnabled);

            await _fixture.Run(create.OpenRecipientSearchModalCommand);
            var search = _fixture.ViewModel<MessageRecipientSearchModalViewModel>();
            foreach (var name in new[] { "Groep 3A", "Ada" })
            {
                var bar = _fixture.Top.FindByName<SearchBar>("RecipientSearchBar");
                bar.Text = name;
                // The search is triggered by a focus-lost event from the bar, with the typed text
                // read from the bar itself, and the first hit is then tapped to select it.
                await _fixture.Run(search.SearchCommand, new FocusEventArgs(bar, false));
                search.SearchItemTappedCommand.Execute(search.SearchRecipients.First());
            }

            await _fixture.Run(search.AddSelectedRecipientsCommand);
            // Adding the selection is asynchronous, so the wait needs both recipients, the group
            // and the colleague, and save to be enabled.
            await _fixture.Until(() => create.Recipients.Count == 2 && create.IsSaveEnabled);
            await _fixture.Run(create.GroupTappedCommand, create.Recipients.Single(r => r.IsGroup));
            var group = _fixture.ViewModel<GroupRecipientsEditModalViewModel>();
            // Carers are nested per child, so SelectMany flattens them before the one carer is
            // deselected. The group then reads as 1 of its 2 carers.
            group.Carers.SelectMany(c => c.Carers).Single(c => c.FullName == "Piet Jansen").IsSelected = false;
            await _fixture.Run(group.SaveCommand);
            await _fixture.Until(() => create.Recipients.Any(r => r.TitlePlusCount == "Groep 3A (1/2)"));

            // The school has lowered its image limit since the app read it: the server refuses the image.
            await _fixture.WithImagesRefusedAsync(async () =>
            {
                // The first queued answer picks the option "2" in the source prompt and the second
                // is the file path returned by the picker.
                _fixture.Answers.Enqueue("2");
                _fixture.Answers.Enqueue(image);
                create.AddImageCommand.Execute(null);
                // The fixture refuses images inside this block, and the shown error quotes a limit
                // of 0 MB. Waiting for the idle flag as well makes sure the failed upload has
                // fully finished.
                await _fixture.Until(() => _fixture.Saw("bos.png is larger than the limit of 0 MB.") && !create.IsBusy);
            });
            // The refused image must leave no attachment behind.
            Assert.False(create.HasImageAttachments);

            _fixture.Answers.Enqueue("2");
            _fixture.Answers.Enqueue(image);
            create.AddImageCommand.Execute(null);
            await _fixture.Until(() => create.HasImageAttachments && !create.IsBusy);
            _fixture.Answers.Enqueue(paper);
            await _fixture.Run(create.AddAttachmentCommand);
            create.MessageContent = "Vrijdag gaan we naar het bos.";
            // Content and attachments alone are not enough: a missing title stops the send with a
            // prompt and nothing is sent.
            await _fixture.Run(create.CreateMessageCommand);
            Assert.True(_fixture.Saw("Please enter a title."));

            create.MessageTitle = title;
            await _fixture.Run(create.CreateMessageCommand);
            await _fixture.Until(() => _fixture.Top is MessageListView && _fixture.ViewModel<MessageListViewModel>().Posts.Any(p => p.Title == title));
            var sent = _fixture.Store.Messages.Single(m => m.Title == title);
            // Receivers are sorted by id because their order depends on how the group and
            // colleague are expanded. The carer deselected in the group edit must not appear.
            Assert.Equal(new long[] { 1, 4 }, sent.Receivers.Select(r => r.UserId).OrderBy(id => id));
            Assert.Equal(new[] { "bos.png", "paklijst.txt" }, sent.AttachmentIds.Select(id => _fixture.Store.UploadedAttachments.Single(a => a.Id == id).Filename));

            // Signing in as the carer with id 4 checks that the new message arrives unread and
            // therefore bold.
            var marie = await OpenMessagesAsync("marie", "Carer123!", true);
            await _fixture.Until(() => marie.Posts.Any(p => p.Title == title));
            Assert.Equal(FontAttributes.Bold, marie.Posts.Single(p => p.Title == title).IsBold);
        }
    }
}
