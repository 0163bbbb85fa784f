/*
 * Drives the timeline end to end through AppFixture. Each test puts posts, attachments or group
 * requests straight into the fixture's store, signs in as a parent or non-parent account, runs
 * view-model commands, and waits until the top page and its view model reach the expected state.
 * The assertions check both sides: what the view models expose, and what ended up in the store,
 * such as likes, comments, sign-up counts and publish state. OpenPostAsync is the shared route
 * from the timeline into a post's details. Tests that change shared users, tenant settings or
 * group requests undo those changes in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ralvavik.Belnetix.Attachment.Dto;
using Ralvavik.Belnetix.Controls;
using Ralvavik.Belnetix.Models.Timeline;
using Ralvavik.Belnetix.ViewModels;
using Ralvavik.Belnetix.ViewModels.Timeline;
using Ralvavik.Belnetix.Views;
using Ralvavik.Belnetix.Views.Timeline;
using StandIn.Server;
using Xamarin.Forms;
using Xunit;

namespace Ralvavik.Belnetix.Tests
{
    /// <summary>
    /// Because these tests share the "App" collection, xUnit runs them one after another against a
    /// single AppFixture instance. Posts added by one test therefore stay in the store for the
    /// tests that follow.
    /// </summary>
    [Collection("App")]
    public class TimelineTests
    {
        private readonly AppFixture _fixture;

        public TimelineTests(AppFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Adds a post directly to the store in tenant 1, with comments enabled and a single group.
        /// It is published at its creation time, so it is not a draft. When no time is given it is
        /// stamped now, which sorts it ahead of older posts.
        /// </summary>
        private Post AddPost(long authorId, long groupId, string title, DateTime? time = null)
        {
            // The GroupIds collection initializer adds to the list the Post already holds rather
            // than assigning a new one. Content reuses the title.
            var post = new Post { Id = _fixture.Store.NextId(), TenantId = 1, AuthorId = authorId, Title = title, Content = title, CommentsEnabled = true, GroupIds = { groupId } };
            post.CreationTime = time ?? DateTime.UtcNow;
            // A PublishTime equal to the creation time is what makes the post published. The
            // drafts test instead sets this to null and sets IsConcept.
            post.PublishTime = post.CreationTime;
            _fixture.Store.Posts.Add(post);
            return post;
        }

        /// <summary>
        /// Stores the bytes as a file through Files.Add, then records an uploaded attachment
        /// pointing at that file, with Bytes set to the array length. It returns the attachment id,
        /// which a test adds to a post's AttachmentIds.
        /// </summary>
        private long AddAttachment(string name, int type, byte[] bytes)
        {
            var attachment = new UploadedAttachment { Id = _fixture.Store.NextId(), TenantId = 1, UserId = 2, FileId = Files.Add(_fixture.Store, name, bytes), Filename = name, FileType = type, Bytes = bytes.Length };
            _fixture.Store.UploadedAttachments.Add(attachment);
            return attachment.Id;
        }

        /// <summary>
        /// Waits until the timeline is on top and has loaded the given post, taps that post through
        /// ItemTappedCommand, then waits for the details page to show the same post. The waits are
        /// needed because loading and navigation finish asynchronously.
        /// </summary>
        private async Task<PostDetailsViewModel> OpenPostAsync(Post post)
        {
            await _fixture.Until(() => _fixture.Top is TimelineView && _fixture.ViewModel<TimelineViewModel>().Posts.Any(p => p.Id == post.Id));
            var timeline = _fixture.ViewModel<TimelineViewModel>();
            await _fixture.Run(timeline.ItemTappedCommand, timeline.Posts.First(p => p.Id == post.Id));
            // Post?.Id covers the moment when the details view model exists but has not loaded its
            // post yet.
            await _fixture.Until(() => _fixture.Top is PostDetailsView && _fixture.ViewModel<PostDetailsViewModel>().Post?.Id == post.Id);
            return _fixture.ViewModel<PostDetailsViewModel>();
        }

        [Fact]
        public async Task The_timeline_pages_ten_at_a_time_filters_by_group_and_searches()
        {
            // Adds twelve posts to group 2 with fixed past timestamps one day apart, older than
            // anything created at run time. Koorweek 1 is the oldest of them and must end the
            // list.
            for (var i = 1; i <= 12; i++)
            {
                AddPost(2, 2, "Koorweek " + i, new DateTime(2020, 1, i, 8, 0, 0, DateTimeKind.Utc));
            }

            // parent: false takes the non-parent sign-in path.
            await _fixture.SignInAsync("regenboog", "anna", "Teacher123!", parent: false);
            await _fixture.Until(() => _fixture.Top is TimelineView);
            var timeline = _fixture.ViewModel<TimelineViewModel>();
            await _fixture.Run(timeline.OpenSelectionModalCommand);
            await _fixture.Until(() => _fixture.Top is SelectionModalView);
            var selection = _fixture.ViewModel<SelectionModalViewModel>();
            // Saving with the Groep 5B item sets the group filter. The wait ends only when the
            // timeline is back on top with that filter and exactly one page of ten posts.
            await _fixture.Run(selection.SaveCommand, selection.Items.Single(i => i.DisplayText == "Groep 5B"));
            await _fixture.Until(() => _fixture.Top is TimelineView && timeline.SelectedGroupFilter.GroupName == "Groep 5B" && timeline.Posts.Count == 10);
            // Twelve posts in the group exceed one page of ten, so more are still to load.
            Assert.False(timeline.AllItemsAreLoaded);

            // ItemAppearingCommand fetches the next page. The loop stops once the view model
            // reports every item loaded.
            while (!timeline.AllItemsAreLoaded)
            {
                await _fixture.Run(timeline.ItemAppearingCommand);
            }

            // The expected count is posts in group 2 that are not deleted and are either published
            // or drafts written by user 2. Comparing distinct ids also shows that paging added no
            // duplicates.
            var inGroup = _fixture.Store.Posts.Count(p => p.GroupIds.Contains(2) && !p.IsDeleted && (!p.IsConcept || p.AuthorId == 2));
            Assert.Equal(inGroup, timeline.Posts.Select(p => p.Id).Distinct().Count());
            Assert.All(timeline.Posts, p => Assert.Contains("Groep 5B", p.GroupNames));
            Assert.Equal("Koorweek 1", timeline.Posts.Last().Title);
            // One more load after everything is loaded must add nothing.
            await _fixture.Run(timeline.ItemAppearingCommand);
            Assert.Equal(inGroup, timeline.Posts.Count);

            // The lower-case query must still find "Koorweek 7". A refresh afterwards brings back
            // a first page of ten, so the search no longer limits the list.
            timeline.SearchQuery = "koorweek 7";
            await _fixture.Run(timeline.SearchCommand);
            Assert.Equal("Koorweek 7", Assert.Single(timeline.Posts).Title);
            await _fixture.Run(timeline.RefreshCommand);
            Assert.Equal(10, timeline.Posts.Count);
        }

        [Fact]
        public async Task Paging_goes_on_after_a_failed_page_and_hiding_drafts_keeps_the_group_filter()
        {
            for (var i = 1; i <= 12; i++)
            {
                // These twelve posts are timestamped minutes ago, so they fill the unfiltered
                // first page of ten ahead of older posts.
                AddPost(2, 1, "Rekenweek " + i, DateTime.UtcNow.AddMinutes(-i));
            }

            await _fixture.SignInAsync("regenboog", "anna", "Teacher123!", parent: false);
            await _fixture.Until(() => _fixture.Top is TimelineView && _fixture.ViewModel<TimelineViewModel>().Posts.Count == 10);
            var timeline = _fixture.ViewModel<TimelineViewModel>();
            // This page load runs offline and fails. The next online call must still add posts, so
            // a failed load must neither end paging nor mark the list complete.
            await _fixture.OfflineAsync(() => _fixture.Run(timeline.ItemAppearingCommand));
            await _fixture.Run(timeline.ItemAppearingCommand);
            Assert.True(timeline.Posts.Count > 10);

            await _fixture.Run(timeline.OpenSelectionModalCommand);
            await _fixture.Until(() => _fixture.Top is SelectionModalView);
            var selection = _fixture.ViewModel<SelectionModalViewModel>();
            await _fixture.Run(selection.SaveCommand, selection.Items.Single(i => i.DisplayText == "Groep 5B"));
            await _fixture.Until(() => _fixture.Top is TimelineView && timeline.SelectedGroupFilter.GroupName == "Groep 5B" && timeline.Posts.Any());
            // Hiding drafts reloads the list while Groep 5B is selected. Every post left must
            // still carry Groep 5B, so the reload keeps the chosen group instead of falling back
            // to all groups.
            timeline.ShowConceptPosts = false;
            await _fixture.Run(timeline.ShowConceptPostsChangedCommand);
            Assert.NotEmpty(timeline.Posts);
            Assert.All(timeline.Posts, p => Assert.Contains("Groep 5B", p.GroupNames));
        }

        [Fact]
        public async Task Drafts_can_be_hidden_and_are_published_from_the_timeline()
        {
            // Turns the stored post into a draft by setting IsConcept and clearing PublishTime.
            // Its author must then see it on the timeline marked as a concept.
            var draft = AddPost(2, 1, "Concept voor de ouders");
            draft.IsConcept = true;
            draft.PublishTime = null;

            await _fixture.SignInAsync("regenboog", "anna", "Teacher123!", parent: false);
            await _fixture.Until(() => _fixture.Top is TimelineView);
            var timeline = _fixture.ViewModel<TimelineViewModel>();
            await _fixture.Until(() => timeline.Posts.Any(p => p.Id == draft.Id && p.IsConcept));
            // With a draft in the list, the switch for hiding drafts must be offered to this
            // account.
            Assert.True(timeline.ShowConceptPostSwitch);

            timeline.ShowConceptPosts = false;
            await _fixture.Run(timeline.ShowConceptPostsChangedCommand);
            Assert.DoesNotContain(timeline.Posts, p => p.IsConcept);
            timeline.ShowConceptPosts = true;
            await _fixture.Run(timeline.ShowConceptPostsChangedCommand);

            // Answers queues the reply the fixture gives to the next prompt. "yes" lets the
            // publish go ahead.
            _fixture.Answers.Enqueue("yes");
            await _fixture.Run(timeline.PublishConceptPostCommand, timeline.Posts.First(p => p.Id == draft.Id));
            // Both the stored post and the timeline item must lose their draft flag, so publishing
            // updates the list in place without a reload.
            Assert.False(draft.IsConcept);
            Assert.False(timeline.Posts.First(p => p.Id == draft.Id).IsConcept);
        }

        [Fact]
        public async Task A_dismissed_group_notice_stays_away_until_someone_else_asks()
        {
            // Two pending requests for group 1 from different users. Only the first is stored
            // before sign-in; the second is added after the dismissal.
            var first = new GroupRequest { GroupId = 1, UserId = 6, Status = "Pending" };
            var second = new GroupRequest { GroupId = 1, UserId = 5, Status = "Pending" };
            _fixture.Store.GroupRequests.Add(first);
            try
            {
                await _fixture.SignInAsync("regenboog", "anna", "Teacher123!", parent: false);
                await _fixture.Until(() => _fixture.Top is TimelineView && _fixture.ViewModel<TimelineViewModel>().GroupNotifications.Any(n => n.GroupId == 1));
                var timeline = _fixture.ViewModel<TimelineViewModel>();
                // Dismissing the notice must remove it from the list at once.
                await _fixture.Run(timeline.DeleteGroupNotificationCommand, timeline.GroupNotifications.First(n => n.GroupId == 1));
                Assert.DoesNotContain(timeline.GroupNotifications, n => n.GroupId == 1);

                // forget: false restarts the app with the stored session kept, so the dismissal
                // has to survive a restart. Waiting for posts makes sure the timeline has loaded
                // before the notice is checked as absent.
                await _fixture.StartAppAsync(forget: false);
                await _fixture.Until(() => _fixture.Top is TimelineView && _fixture.ViewModel<TimelineViewModel>().Posts.Any());
                Assert.DoesNotContain(_fixture.ViewModel<TimelineViewModel>().GroupNotifications, n => n.GroupId == 1);

                _fixture.Store.GroupRequests.Add(second);
                await _fixture.StartAppAsync(forget: false);
                // With a second requester the notice must return with UserCount 2, so a dismissal
                // covers only the requests that existed when it was made.
                await _fixture.Until(() => _fixture.Top is TimelineView && _fixture.ViewModel<TimelineViewModel>().GroupNotifications.Any(n => n.GroupId == 1 && n.UserCount == 2));
            }
            finally
            {
                // Removing both requests whatever the outcome keeps them out of the store for
                // later tests.
                _fixture.Store.GroupRequests.Remove(first);
                _fixture.Store.GroupRequests.Remove(second);
            }
        }

        [Fact]
        public async Task A_parent_likes_comments_sees_who_liked_and_opens_an_attachment()
        {
            var post = AddPost(2, 1, "Luizencontrole");
            // An attachment of FileType.File is not media, so the details view model lists it
            // under OtherPostAttachments.
            post.AttachmentIds.Add(AddAttachment("Brief luizen.pdf", FileType.File, new byte[] { 1, 2, 3 }));

            await _fixture.SignInAsync("regenboog", "piet", "Carer123!");
            var details = await OpenPostAsync(post);
            await _fixture.Run(details.ToggleLikeCommand);
            Assert.True(details.Post.IsLikedModel);
            // The like must reach the stored post under user id 3, not just flip IsLikedModel
            // locally.
            Assert.Contains(3L, post.LikedBy);
            await _fixture.Run(details.ShowLikesCommand);
            await _fixture.Until(() => _fixture.Top is LikesFromUsersModalView);
            Assert.Equal("Piet Jansen", Assert.Single(_fixture.ViewModel<LikesFromUsersModalViewModel>().UserLikes).FullName);
            await _fixture.Run(_fixture.ViewModel<LikesFromUsersModalViewModel>().BackCommand);

            details.NewComment = "Bedankt voor de brief";
            // The comment command takes the page's CommentEditor, found by name, as its parameter.
            await _fixture.Run(details.PostCommentCommand, _fixture.Top.FindByName<BorderlessEditor>("CommentEditor"));
            Assert.Equal("Bedankt voor de brief", Assert.Single(post.Comments).Content);
            // CommentCount on the details post must rise together with the stored comment.
            Assert.Equal(1, details.Post.CommentCount);

            await _fixture.Run(details.OpenOtherAttachment, details.Post.OtherPostAttachments.Single());
            // Opened files show up in the fixture's Printed lines. The last line starting with
            // "[open] " carries the path after its seven-character prefix, and the file there must
            // hold the attachment's bytes.
            var opened = _fixture.Printed.Last(p => p.StartsWith("[open] ")).Substring(7);
            Assert.EndsWith("Brief luizen.pdf", opened);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(opened));
        }

        [Fact]
        public async Task Images_open_full_screen_play_videos_and_download_only_where_allowed()
        {
            var post = AddPost(2, 1, "Sportdag");
            // The image and the video are both media, in the order added. So
            // MediaPostAttachments[0] is the image and Media[1] is the video.
            post.AttachmentIds.Add(AddAttachment("sprint.png", FileType.Image, new byte[] { 9, 8, 7 }));
            post.AttachmentIds.Add(AddAttachment("finish.mp4", FileType.Video, new byte[] { 6, 5 }));

            await _fixture.SignInAsync("regenboog", "piet", "Carer123!");
            var details = await OpenPostAsync(post);
            await _fixture.Run(details.OpenFullScreenCommand, details.Post.MediaPostAttachments[0]);
            await _fixture.Until(() => _fixture.Top is FullScreenImagesView);
            var images = _fixture.ViewModel<FullScreenImagesViewModel>();
            Assert.Equal("sprint.png", images.CurrentMedia.Filename);
            // Without a plus account, downloading is disabled. The disabled command must show
            // YouNeedAPlusAccount, and the queued "no" answers the prompt it raises.
            Assert.False(images.DownloadMediaEnabled);
            _fixture.Answers.Enqueue("no");
            await _fixture.Run(images.DownloadMediaDisabledCommand);
            Assert.True(_fixture.Saw("YouNeedAPlusAccount"));

            // Moving to the video and tapping it must open the video modal with the media's Src as
            // its VideoUrl.
            images.CurrentMedia = images.Media[1];
            await _fixture.Run(images.VideoTappedCommand);
            await _fixture.Until(() => _fixture.Top is FullScreenVideoModalView);
            Assert.Equal(images.CurrentMedia.Src, _fixture.ViewModel<FullScreenVideoModalViewModel>().VideoUrl);

            // Anna's plus account, as an activated purchase would leave it on the server.
            var anna = _fixture.Store.Users.First(u => u.UserName == "anna" && u.TenantId == 1);
            // Setting a start date on the stored user is enough for the next sign-in to enable
            // downloads. The finally block clears it again.
            anna.PlusAccountStartDate = DateTime.UtcNow;
            var school = _fixture.Store.Tenants.First(t => t.Id == 1);
            try
            {
                await _fixture.SignInAsync("regenboog", "anna", "Teacher123!", parent: false);
                details = await OpenPostAsync(post);
                await _fixture.Run(details.OpenFullScreenCommand, details.Post.MediaPostAttachments[0]);
                // The wait runs until DownloadMediaEnabled turns true rather than reading it once
                // when the view appears.
                await _fixture.Until(() => _fixture.Top is FullScreenImagesView && _fixture.ViewModel<FullScreenImagesViewModel>().DownloadMediaEnabled);
                await _fixture.Run(_fixture.ViewModel<FullScreenImagesViewModel>().DownloadMediaCommand);
                // Downloading also ends in an open step, so the last "[open] " path must hold the
                // image's bytes.
                Assert.Equal(new byte[] { 9, 8, 7 }, File.ReadAllBytes(_fixture.Printed.Last(p => p.StartsWith("[open] ")).Substring(7)));

                // With this tenant setting at "false", downloads stay disabled even with a plus
                // account. A fresh sign-in picks the setting up, and the disabled command must
                // then show SchoolHasDisabledDownloads.
                school.Settings["App.TenantManagement.DownloadImagesActivated"] = "false";
                await _fixture.SignInAsync("regenboog", "anna", "Teacher123!", parent: false);
                details = await OpenPostAsync(post);
                await _fixture.Run(details.OpenFullScreenCommand, details.Post.MediaPostAttachments[0]);
                await _fixture.Until(() => _fixture.Top is FullScreenImagesView);
                Assert.False(_fixture.ViewModel<FullScreenImagesViewModel>().DownloadMediaEnabled);
                await _fixture.Run(_fixture.ViewModel<FullScreenImagesViewModel>().DownloadMediaDisabledCommand);
                Assert.True(_fixture.Saw("SchoolHasDisabledDownloads"));
            }
            finally
            {
                // Removing the setting and the start date lets later tests sign in with neither
                // change in place.
                school.Settings.Remove("App.TenantManagement.DownloadImagesActivated");
                anna.PlusAccountStartDate = null;
            }
        }

        [Fact]
        public async Task Sign_up_answers_are_counted_a_full_request_refuses_more_and_the_author_sees_the_results()
        {
            var post = AddPost(2, 1, "Hulp bij de kerstmarkt");
            post.ExpirationDate = DateTime.UtcNow.AddDays(3);
            // With MaximumSignUps set to 1, the first yes fills the request.
            post.SignUpRequests.Add(new PostSignUpRequest { Id = _fixture.Store.NextId(), Request = "Ik help mee", MaximumSignUps = 1, Share = true });
            var request = post.SignUpRequests[0];

            await _fixture.SignInAsync("regenboog", "marie", "Carer123!");
            var details = await OpenPostAsync(post);
            await _fixture.Run(details.PostSignUpRequestYesCommand, details.Post.PostSignUpRequests[0]);
            Assert.True(details.Post.PostSignUpRequests[0].ChoiceIsYes);

            await _fixture.SignInAsync("regenboog", "piet", "Carer123!");
            details = await OpenPostAsync(post);
            var answer = details.Post.PostSignUpRequests[0];
            // The second yes is refused: MaximumReachedDuringSignUp is set and Choice stays null.
            // A maybe is still accepted afterwards.
            await _fixture.Run(details.PostSignUpRequestYesCommand, answer);
            Assert.True(answer.MaximumReachedDuringSignUp);
            Assert.Null(answer.Choice);
            await _fixture.Run(details.PostSignUpRequestMaybeCommand, answer);
            Assert.True(answer.ChoiceIsMaybe);
            // Count takes an answer code, and codes 1, 2 and 3 line up with the yes, no and maybe
            // totals checked below. Here that is one yes, no no and one maybe.
            Assert.Equal((1, 0, 1), (request.Count(1), request.Count(2), request.Count(3)));

            await _fixture.SignInAsync("regenboog", "anna", "Teacher123!", parent: false);
            details = await OpenPostAsync(post);
            // The author's results view must report the same totals and list both answering
            // parents in the order they answered.
            await _fixture.Run(details.ViewSignUpResultsCommand);
            await _fixture.Until(() => _fixture.Top is SignUpResultsView && _fixture.ViewModel<SignUpResultsViewModel>().SignUpRequests.Any());
            var results = _fixture.ViewModel<SignUpResultsViewModel>().SignUpRequests.Single();
            Assert.Equal((1, 0, 1), (results.CountYes, results.CountNo, results.CountMayBe));
            Assert.Equal(new[] { "Marie Bakker", "Piet Jansen" }, results.SignUpRequests.Select(r => r.Parent));
        }

        [Fact]
        public async Task A_comment_on_a_post_removed_meanwhile_fails_with_the_servers_message()
        {
            var post = AddPost(2, 1, "Gymkleding");
            await _fixture.SignInAsync("regenboog", "piet", "Carer123!");
            var details = await OpenPostAsync(post);
            // The post is deleted in the store after its details page has opened, so the app still
            // shows it when the comment is sent.
            post.IsDeleted = true;

            details.NewComment = "Is het morgen gym?";
            await _fixture.Run(details.PostCommentCommand, _fixture.Top.FindByName<BorderlessEditor>("CommentEditor"));

            // No comment may be stored, and the message returned by the server must be shown to
            // the user.
            Assert.Empty(post.Comments);
            Assert.True(_fixture.Saw("This post does not exist or was removed."));
        }
    }
}
