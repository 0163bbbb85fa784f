/*
 * Drives creating, drafting, editing and deleting timeline posts through the app's view models
 * against the shared AppFixture store. A teacher signs in and opens the create page, picks a group
 * in the selection modal and adds media or files through queued picker answers. The page is then
 * published, and the tests check the timeline rows and the stored Post objects. Some tests change
 * school settings or user privacy in the shared store, and restore them in finally blocks so later
 * tests in the "App" collection start from the same data.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralvavik.Belnetix.Attachment.Dto;
using Ralvavik.Belnetix.PrivacySettings.Dto;
using Ralvavik.Belnetix.ViewModels;
using Ralvavik.Belnetix.ViewModels.Timeline;
using Ralvavik.Belnetix.Views;
using Ralvavik.Belnetix.Views.Timeline;
using StandIn.Server;
using Xunit;

namespace Ralvavik.Belnetix.Tests
{
    [Collection("App")]
    public class PostCreateTests
    {
        private readonly AppFixture _fixture;

        public PostCreateTests(AppFixture fixture)
        {
            _fixture = fixture;
        }

        private static string TempFile(string name, int size)
        {
            // The GUID in the path keeps files apart when two tests use the same name such as
            // "klas.png", while the name stays at the end so the app shows it in messages.
            var path = Path.Combine(Path.GetTempPath(), "iss5-" + Guid.NewGuid().ToString("N") + "-" + name);
            // Fills the file with the byte values 0, 1, 2 and so on, wrapping after 255, so any
            // requested size can be built.
            File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)i).ToArray());
            return path;
        }

        /// <summary>
        /// Read again on each use because the fixture's current view model changes after every
        /// navigation.
        /// </summary>
        private TimelineViewModel Timeline => _fixture.ViewModel<TimelineViewModel>();

        /// <summary>Signs the teacher in and opens a new post with the group chosen in the selection modal.</summary>
        private async Task<PostCreateViewModel> NewPostAsync(string group)
        {
            await _fixture.SignInAsync("regenboog", "anna", "Teacher123!", parent: false);
            await _fixture.Until(() => _fixture.Top is TimelineView);
            await _fixture.Run(Timeline.OpenCreatePostPageCommand);
            // The create page loads its groups asynchronously, and the selection modal needs them,
            // so the wait covers both the page and a non-empty group list.
            await _fixture.Until(() => _fixture.Top is PostCreateView && _fixture.ViewModel<PostCreateViewModel>().Groups.Any());
            var post = _fixture.ViewModel<PostCreateViewModel>();
            await _fixture.Run(post.OpenSelectionModalCommand);
            await _fixture.Until(() => _fixture.Top is SelectionModalView);
            var selection = _fixture.ViewModel<SelectionModalViewModel>();
            // SaveCommand is run first with the chosen item as its parameter and then once without
            // one. The wait afterwards requires the create page back on top with a group selected.
            await _fixture.Run(selection.SaveCommand, selection.Items.Single(i => i.DisplayText == group));
            await _fixture.Run(selection.SaveCommand);
            await _fixture.Until(() => _fixture.Top is PostCreateView && post.HasSelectedGroups);
            return post;
        }

        private async Task AddMediaAsync(PostCreateViewModel post, string choice, string path)
        {
            // Remembering the count lets the wait spot the new attachment even when earlier media
            // are already on the post.
            var count = post.MediaAttachments.Count;
            _fixture.Answers.Enqueue(choice);
            _fixture.Answers.Enqueue(path);
            post.AddMediaCommand.Execute(null);
            // Picking media starts work that the command does not await, so the test polls until
            // an attachment is added and the page is idle.
            await _fixture.Until(() => post.MediaAttachments.Count > count && !post.IsBusy);
        }

        private async Task SignInAndWaitForPostsAsync(string user)
        {
            // Only the teacher signs in with the teacher password and as a non-parent, and every
            // other user is treated as a carer. The wait for a non-empty timeline makes the later
            // checks on Timeline.Posts reliable.
            await _fixture.SignInAsync("regenboog", user, user == "anna" ? "Teacher123!" : "Carer123!", parent: user != "anna");
            await _fixture.Until(() => _fixture.Top is TimelineView && Timeline.Posts.Any());
        }

        [Fact]
        public async Task A_new_post_with_photo_file_and_sign_up_request_shows_on_the_timeline()
        {
            await _fixture.SignInAsync("regenboog", "anna", "Teacher123!", parent: false);
            await _fixture.Until(() => _fixture.Top is TimelineView);
            await _fixture.Run(Timeline.OpenCreatePostPageCommand);
            await _fixture.Until(() => _fixture.Top is PostCreateView && _fixture.ViewModel<PostCreateViewModel>().Groups.Any());
            // A new post shows the title key "NewMessage", while an edited one shows
            // "EditMessage".
            Assert.Equal("NewMessage", _fixture.ViewModel<PostCreateViewModel>().Title);
            // Publishing an empty post only shows the prompt and stays on the page.
            await _fixture.Run(_fixture.ViewModel<PostCreateViewModel>().PublishPostOrConceptPostCommand);
            Assert.True(_fixture.Saw("Write a message or add a file first."));

            // Signs in again and opens a fresh create page, so the empty page above is left
            // behind.
            var post = await NewPostAsync("Groep 3A");
            post.PostTitle = "Ouderavond";
            post.EditorContent = "Komt u ook?";
            // An image the server refuses, its limit lowered since the page opened, is not added.
            await _fixture.WithImagesRefusedAsync(async () =>
            {
                _fixture.Answers.Enqueue("SelectImages");
                _fixture.Answers.Enqueue(TempFile("groot.png", 64));
                post.AddMediaCommand.Execute(null);
                // The fixture refuses images here and the error quotes a limit of 0 MB. The same
                // picker path that works afterwards is therefore not blocked by the app's own size
                // check.
                await _fixture.Until(() => _fixture.Saw("groot.png is larger than the limit of 0 MB.") && !post.IsBusy);
            });
            Assert.False(post.HasMediaAttachments);
            await AddMediaAsync(post, "SelectImages", TempFile("klas.png", 64));
            _fixture.Answers.Enqueue(TempFile("agenda.pdf", 32));
            await _fixture.Run(post.AddAttachmentCommand);
            // The PDF counts as an other attachment and not as media.
            Assert.Single(post.OtherAttachments);

            await _fixture.Run(post.OpenSignUpListModalCommand);
            await _fixture.Until(() => _fixture.Top is CreateOrUpdateSignUpRequestView);
            var request = _fixture.ViewModel<CreateOrUpdateSignUpRequestViewModel>();
            request.SignUpRequest.Request = "Ik kom";
            // A maximum of 0 sign-ups is rejected with the "MaximumSignUpRequestAtLeastOne"
            // message and the modal stays open. 30 is then accepted.
            request.SignUpRequest.MaximumSignUpsString = "0";
            await _fixture.Run(request.SaveCommand);
            Assert.True(_fixture.Saw("MaximumSignUpRequestAtLeastOne"));
            request.SignUpRequest.MaximumSignUpsString = "30";
            await _fixture.Run(request.SaveCommand);
            await _fixture.Until(() => _fixture.Top is PostCreateView && post.HasSignUpRequests);

            post.ExpirationDate = DateTime.Today.AddDays(5);
            // Five days ahead at 18:30 local time. The store keeps it as UTC, so the check
            // converts back with ToLocalTime and compares with today plus 5 days plus 18.5 hours.
            post.ExpirationTime = new TimeSpan(18, 30, 0);
            await _fixture.Run(post.PublishPostOrConceptPostCommand);
            await _fixture.Until(() => _fixture.Top is TimelineView && Timeline.Posts.Any(p => p.Title == "Ouderavond"));

            var row = Timeline.Posts.First(p => p.Title == "Ouderavond");
            Assert.Equal(new[] { "Groep 3A" }, row.GroupNames);
            // One image, one file and one sign-up request should each be counted once on the
            // timeline row.
            Assert.Equal((1, 1, 1), (row.Media.Count, row.AmountOfFileAttachments, row.AmountOfSignUpRequests));
            var stored = _fixture.Store.Posts.Single(p => p.Id == row.Id);
            Assert.Equal(30, stored.SignUpRequests.Single().MaximumSignUps);
            Assert.Equal(DateTime.Today.AddDays(5).AddHours(18.5), stored.ExpirationDate.Value.ToLocalTime());
        }

        [Fact]
        public async Task A_draft_is_seen_by_its_author_alone_until_it_is_published()
        {
            var post = await NewPostAsync("Groep 5B");
            // A new post offers saving as a draft.
            Assert.True(post.ShowSaveAsConceptButton);
            post.PostTitle = "Concept schoolreis";
            await _fixture.Run(post.SavePostAsConceptCommand);
            await _fixture.Until(() => _fixture.Top is TimelineView);
            var stored = _fixture.Store.Posts.Single(p => p.Title == "Concept schoolreis");
            Assert.True(stored.IsConcept);

            // Another user's timeline must not list the draft.
            await SignInAndWaitForPostsAsync("marie");
            Assert.DoesNotContain(Timeline.Posts, p => p.Id == stored.Id);

            await SignInAndWaitForPostsAsync("anna");
            await _fixture.Run(Timeline.EditConceptPostCommand, Timeline.Posts.Single(p => p.Id == stored.Id));
            // The edit page fills itself asynchronously, so IsConcept being set is the sign that
            // the draft has loaded.
            await _fixture.Until(() => _fixture.Top is PostCreateView && _fixture.ViewModel<PostCreateViewModel>().IsConcept);
            post = _fixture.ViewModel<PostCreateViewModel>();
            // Unlike a published post, a draft opened again still offers group choice and saving
            // as a draft.
            Assert.True(post.IsEdit && post.ShowGroupSelectionFrame && post.ShowSaveAsConceptButton);
            await _fixture.Run(post.PublishPostOrConceptPostCommand);
            await _fixture.Until(() => _fixture.Top is TimelineView);
            // Publishing clears the draft flag on the same stored object, after which the carer
            // sees the post.
            Assert.False(stored.IsConcept);

            await SignInAndWaitForPostsAsync("marie");
            Assert.Contains(Timeline.Posts, p => p.Id == stored.Id);
        }

        [Fact]
        public async Task Publishing_after_a_failed_draft_save_posts_it_with_the_right_sign_up_requests_left()
        {
            var post = await NewPostAsync("Groep 3A");
            // Each request modal is opened by a command and only usable once its view is on top.
            // The helper waits for that and returns the modal's view model.
            async Task<CreateOrUpdateSignUpRequestViewModel> OpenRequestAsync(ICommand command, object request = null)
            {
                await _fixture.Run(command, request);
                await _fixture.Until(() => _fixture.Top is CreateOrUpdateSignUpRequestView);
                return _fixture.ViewModel<CreateOrUpdateSignUpRequestViewModel>();
            }

            foreach (var text in new[] { "Fietsen", "Rijden", "Koken" })
            {
                var request = await OpenRequestAsync(post.OpenSignUpListModalCommand);
                request.SignUpRequest.Request = text;
                await _fixture.Run(request.SaveCommand);
            }

            // Opening the second request and closing it must change nothing.
            await _fixture.Run((await OpenRequestAsync(post.SignUpRequestEditCommand, post.SignUpRequests[1])).CloseCommand);
            // Index 0 removes "Fietsen", which leaves "Rijden" and "Koken". Index 1 then removes
            // "Koken", so only "Rijden" is left. Each delete needs a queued "yes" for its
            // confirmation.
            foreach (var index in new[] { 0, 1 })
            {
                _fixture.Answers.Enqueue("yes");
                await _fixture.Run((await OpenRequestAsync(post.SignUpRequestEditCommand, post.SignUpRequests[index])).DeleteCommand);
            }

            Assert.Equal("Rijden", Assert.Single(post.SignUpRequests).Request);

            // A draft save without title or content fails with the prompt. The publish that
            // follows must still carry only the one remaining request and not create a draft.
            await _fixture.Run(post.SavePostAsConceptCommand);
            Assert.True(_fixture.Saw("Write a message or add a file first."));
            post.PostTitle = "Hulp bij de sportdag";
            await _fixture.Run(post.PublishPostOrConceptPostCommand);
            await _fixture.Until(() => _fixture.Top is TimelineView);
            var stored = _fixture.Store.Posts.Single(p => p.Title == "Hulp bij de sportdag");
            Assert.False(stored.IsConcept);
            Assert.Equal("Rijden", stored.SignUpRequests.Single().Request);
        }

        [Fact]
        public async Task A_published_post_is_edited_with_its_groups_kept_and_deleted_after_confirming()
        {
            // Seeded directly as an already published post in group 1, with a publish time and a
            // future expiry, so the teacher's timeline lists it.
            var stored = new Post { Id = _fixture.Store.NextId(), TenantId = 1, AuthorId = 2, Title = "Zwemles", Content = "Oude tekst", GroupIds = { 1 }, CreationTime = DateTime.UtcNow, PublishTime = DateTime.UtcNow, ExpirationDate = DateTime.UtcNow.AddDays(7) };
            _fixture.Store.Posts.Add(stored);
            await SignInAndWaitForPostsAsync("anna");

            async Task<PostCreateViewModel> EditAsync()
            {
                // Edits start from the timeline, go to the details page once its post has loaded,
                // and then to the create page in edit mode with its groups filled in.
                await _fixture.Until(() => _fixture.Top is TimelineView && Timeline.Posts.Any(p => p.Id == stored.Id));
                await _fixture.Run(Timeline.ItemTappedCommand, Timeline.Posts.Single(p => p.Id == stored.Id));
                await _fixture.Until(() => _fixture.Top is PostDetailsView && _fixture.ViewModel<PostDetailsViewModel>().Post != null);
                await _fixture.Run(_fixture.ViewModel<PostDetailsViewModel>().EditPostCommand);
                await _fixture.Until(() => _fixture.Top is PostCreateView && _fixture.ViewModel<PostCreateViewModel>().HasSelectedGroups);
                return _fixture.ViewModel<PostCreateViewModel>();
            }

            var post = await EditAsync();
            Assert.Equal("EditMessage", post.Title);
            // A published post being edited hides both the group selection and the draft button.
            Assert.False(post.ShowGroupSelectionFrame || post.ShowSaveAsConceptButton);
            post.EditorContent = "Nieuwe tekst";
            await _fixture.Run(post.PublishPostOrConceptPostCommand);
            // The editor text is stored wrapped in a paragraph, and the original group 1 is kept
            // because the groups could not be changed.
            Assert.Equal(("<p>Nieuwe tekst</p>", 1L), (stored.Content, stored.GroupIds.Single()));

            post = await EditAsync();
            // Answering "no" to the delete confirmation must leave the post untouched.
            _fixture.Answers.Enqueue("no");
            await _fixture.Run(post.DeletePostCommand);
            Assert.False(stored.IsDeleted);
            _fixture.Answers.Enqueue("yes");
            await _fixture.Run(post.DeletePostCommand);
            await _fixture.Until(() => _fixture.Top is TimelineView && Timeline.Posts.Any());
            Assert.True(stored.IsDeleted);
            Assert.DoesNotContain(Timeline.Posts, p => p.Id == stored.Id);
        }

        [Fact]
        public async Task Saving_waits_until_the_videos_fit_the_weekly_limit()
        {
            var school = _fixture.Store.Tenants.First(t => t.Id == 1);
            // Sets the school's weekly video allowance to 1 MB in the shared store. The finally
            // block removes it again so later tests keep the default.
            school.Settings["App.TenantManagement.VideoMegabytesPerWeek"] = "1";
            try
            {
                var post = await NewPostAsync("Groep 3A");
                post.EditorContent = "Filmpje van de musical";
                // 1300 × 1024 = 1,331,200 bytes, which is more than 1 MB, so the limit is reached
                // as soon as the video is attached.
                await AddMediaAsync(post, "SelectVideos", TempFile("musical.mp4", 1300 * 1024));
                Assert.True(post.VideoLimitReached);
                var posts = _fixture.Store.Posts.Count;
                await _fixture.Run(post.PublishPostOrConceptPostCommand);
                Assert.True(_fixture.Saw("of this week's video limit used: this video is too large."));
                // Publishing is refused with the limit message and the store gains no post.
                Assert.Equal(posts, _fixture.Store.Posts.Count);

                // Removing the only video brings usage back under the limit and clears the flag.
                post.RemoveMediaCommand.Execute(post.MediaAttachments.Single());
                Assert.False(post.VideoLimitReached);
            }
            finally
            {
                school.Settings.Remove("App.TenantManagement.VideoMegabytesPerWeek");
            }
        }

        [Fact]
        public async Task The_privacy_answers_of_the_chosen_groups_show_before_posting_a_photo()
        {
            var marie = _fixture.Store.Users.Single(u => u.Id == 4);
            var before = marie.PrivacySettings;
            // User 4 answers the SchoolWapps privacy question with no. The original settings are
            // kept in before and put back in finally, because the store is shared.
            marie.PrivacySettings = new() { new UserPrivacySettingsDto { PrivacyQuestionType = PrivacyQuestionType.SchoolWapps, Selected = false } };
            try
            {
                var post = await NewPostAsync("Groep 5B");
                // The objection only counts once a photo is attached, so the flag is false before
                // and true after adding the image.
                Assert.False(post.GroupHasObjections);
                await AddMediaAsync(post, "SelectImages", TempFile("klas.png", 64));
                Assert.True(post.GroupHasObjections);

                await _fixture.Run(post.TapPrivacyCommand);
                await _fixture.Until(() => _fixture.Top is PrivacyModalView);
                var privacy = _fixture.ViewModel<PrivacyModalViewModel>();
                var group = Assert.Single(privacy.Groups);
                Assert.Equal("Groep 5B", group.GroupName);
                // Expanding the group lists each member's answers. User 4's row shows no consent
                // for showing on the portal.
                privacy.ExpandGroupCommand.Execute(group);
                Assert.False(group.UserPrivacy.Single(u => u.FullName == "Marie Bakker").ShowOnPortalConsent);
            }
            finally
            {
                marie.PrivacySettings = before;
            }
        }
    }
}
