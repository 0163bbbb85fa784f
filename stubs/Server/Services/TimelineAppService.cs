// Stand-in for the backend: the timeline: posts of the user's groups, likes, comments, sign-up
// requests, concepts and the posting itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.UI;
using Ralvavik.Belnetix.Attachment.Dto;
using Ralvavik.Belnetix.Posts.Dto;
using Ralvavik.Belnetix.PrivacySettings.Dto;
using Ralvavik.Belnetix.Timeline;
using Ralvavik.Belnetix.Timeline.Dto;

namespace StandIn.Server
{
    public class TimelineAppService : AppServiceBase, ITimelineAppService
    {
        private IEnumerable<Group> SchoolGroups => Store.Groups.Where(g => g.TenantId == CurrentUser.TenantId);

        /// <summary>Staff post in the groups they teach or run; the admin in every group of the school.</summary>
        private List<Group> PostGroups()
        {
            return SchoolGroups.Where(g => CurrentUser.IsAdmin || g.Members.GetValueOrDefault(CurrentUser.Id) is "Teacher" or "GroupAdmin").ToList();
        }

        /// <summary>The groups the user or one of their children is in (every group for the admin).</summary>
        private List<Group> ViewGroups()
        {
            var ids = Store.ChildLinks.Where(l => l.CarerId == CurrentUser.Id).Select(l => l.PupilId).Append(CurrentUser.Id).ToList();
            return SchoolGroups.Where(g => CurrentUser.IsAdmin || ids.Any(g.Members.ContainsKey)).ToList();
        }

        private bool CanSee(Post post, List<long> groupIds)
        {
            return !post.IsDeleted && post.TenantId == CurrentUser.TenantId
                && (post.AuthorId == CurrentUser.Id || (!post.IsConcept && post.GroupIds.Any(groupIds.Contains)));
        }

        private Post FindPost(long id)
        {
            CheckPermission("Pages.Timeline");
            var groupIds = ViewGroups().Select(g => g.Id).ToList();
            return Store.Posts.FirstOrDefault(p => p.Id == id && CanSee(p, groupIds))
                ?? throw new UserFriendlyException("This post does not exist or was removed.");
        }

        private bool CanEdit(Post post) => post.AuthorId == CurrentUser.Id || CurrentUser.IsAdmin;

        private Post FindEditablePost(long id)
        {
            var post = FindPost(id);
            return CanEdit(post) ? post : throw new UserFriendlyException("Only the author can change this post.");
        }

        private string Picture(long userId) => ProfilePictures.Url(Session, Store.Users.First(u => u.Id == userId));

        private bool Feature(string name) => !Store.Features.TryGetValue(name, out var value) || value == "true";

        private string Setting(string name) => Store.Setting(CurrentUser.TenantId, name);

        private List<GetAttachmentOutputDto> Attachments(Post post, bool media, bool includeVideos = true)
        {
            return post.AttachmentIds.Select(id => Store.UploadedAttachments.First(a => a.Id == id))
                .Where(a => media ? a.FileType == FileType.Image || (includeVideos && a.FileType == FileType.Video) : a.FileType == FileType.File)
                .Select(a => a.ToDto(Session)).ToList();
        }

        /// <summary>The privacy answer of a group member; null while unanswered.</summary>
        private static bool? Consent(User user) => user.PrivacySettings?.FirstOrDefault(s => s.PrivacyQuestionType == PrivacyQuestionType.SchoolWapps)?.Selected;

        private GetGroupDto ToGroupDto(Group group)
        {
            return new GetGroupDto
            {
                Id = group.Id,
                GroupName = group.Name,
                HasPrivacyObjections = group.Members.Keys.Any(id => Consent(Store.Users.First(u => u.Id == id)) == false)
            };
        }

        public Task<GetMetadataForTimelineOutputDto> GetMetadataForTimeline()
        {
            CheckPermission("Pages.Timeline");
            var postGroupIds = PostGroups().Select(g => g.Id).ToList();
            var notifications = Store.GroupRequests.Where(r => r.Status == "Pending" ? postGroupIds.Contains(r.GroupId) : r.UserId == CurrentUser.Id)
                .Where(r => SchoolGroups.Any(g => g.Id == r.GroupId))
                .GroupBy(r => new { r.GroupId, r.Status })
                .Select(x => new TimelineGroupNotification
                {
                    GroupId = x.Key.GroupId,
                    GroupName = Store.Groups.First(g => g.Id == x.Key.GroupId).Name,
                    NotificationType = Enum.Parse<TimelineGroupNotificationType>("Request" + x.Key.Status),
                    UserCount = x.Count(),
                    UserIds = x.Select(r => r.UserId).ToList()
                }).ToList();

            // The school's newest flash message the user has not seen yet is shown once.
            var flash = Store.FlashMessages.LastOrDefault(f => f.TenantId == CurrentUser.TenantId && !f.SeenBy.Contains(CurrentUser.Id));
            flash?.SeenBy.Add(CurrentUser.Id);
            return Task.FromResult(new GetMetadataForTimelineOutputDto
            {
                GroupList = ViewGroups().Select(ToGroupDto).ToList(),
                CanCreateOrEditPost = postGroupIds.Any(),
                TimelineGroupNotifications = notifications,
                ConceptPostFeatureEnabled = Feature("App.ConceptPostFeature"),
                HasNewFlashMessage = flash != null,
                FlashMessage = flash == null ? null : new Ralvavik.Belnetix.FlashMessages.Dto.FlashMessageDto { Title = flash.Title, Content = flash.Content }
            });
        }

        public Task<GetPagedTimelinePostsOutputDto> GetPostsForTimelineList(GetPostsForTimelineInputDto input)
        {
            CheckPermission("Pages.Timeline");
            var groupIds = ViewGroups().Select(g => g.Id).ToList();
            var search = input.SearchQuery?.Trim();
            var posts = Store.Posts.Where(p => CanSee(p, groupIds) && (!p.IsConcept || input.ShowConceptPosts))
                .Where(p => input.GroupId == null || p.GroupIds.Contains(input.GroupId.Value))
                .Where(p => string.IsNullOrEmpty(search) || (p.Title ?? "").Contains(search, StringComparison.OrdinalIgnoreCase) || (p.Content ?? "").Contains(search, StringComparison.OrdinalIgnoreCase))
                .Where(p => input.TimeOfPostingOfOldestPostInList == null || p.PostingTime < input.TimeOfPostingOfOldestPostInList.Value.ToUniversalTime())
                .OrderByDescending(p => p.PostingTime)
                .Take(input.MaxResultCount > 0 ? input.MaxResultCount : 10);

            return Task.FromResult(new GetPagedTimelinePostsOutputDto
            {
                Posts = posts.Select(p => new GetPostForListOutputDto
                {
                    Id = p.Id,
                    Title = p.Title,
                    Content = p.Content,
                    AuthorProfilePicture = Picture(p.AuthorId),
                    CreationTime = p.CreationTime,
                    PublishTime = p.PublishTime,
                    IsConcept = p.IsConcept,
                    GroupNames = p.GroupIds.Select(id => Store.Groups.First(g => g.Id == id).Name).ToList(),
                    Media = Attachments(p, true, input.IncludeVideos),
                    AmountOfFileAttachments = Attachments(p, false).Count,
                    AmountOfSignUpRequests = p.SignUpRequests.Count,
                    AmountOfLikes = p.LikedBy.Count,
                    IsLiked = p.LikedBy.Contains(CurrentUser.Id)
                }).ToList()
            });
        }

        public Task<GetPostOutputDto> GetIndividualPost(GetIndividualPostInputDto input)
        {
            var post = FindPost(input.EntityId);
            return Task.FromResult(new GetPostOutputDto
            {
                Id = post.Id,
                Title = post.Title,
                Content = post.Content,
                CreationTime = post.CreationTime,
                ExpirationDate = post.ExpirationDate,
                IsConcept = post.IsConcept,
                IsUrgent = post.IsUrgent,
                ShowOnIntegratedWebsite = post.ShowOnIntegratedWebsite,
                CommentsEnabled = post.CommentsEnabled,
                Editable = CanEdit(post),
                PostToGroups = post.GroupIds.Select(id => ToGroupDto(Store.Groups.First(g => g.Id == id))).ToList(),
                AmountOfLikes = post.LikedBy.Count,
                IsLiked = post.LikedBy.Contains(CurrentUser.Id),
                UserToPostLikes = post.LikedBy.Select(id => Store.Users.First(u => u.Id == id))
                    .Select(u => new GetUserToLikeOutputDto { FullName = u.FullName, ProfilePicture = Picture(u.Id) }).OrderBy(l => l.FullName).ToList(),
                TotalAmountOfComments = post.Comments.Count,
                AuthorProfilePicture = Picture(post.AuthorId),
                Media = Attachments(post, true, input.IncludeVideos),
                Files = Attachments(post, false),
                Comments = Comments(post).Comments,
                SignUpRequests = post.SignUpRequests.Select(r => ToSignUpDto(post, r, false)).ToList()
            });
        }

        public Task<int> ToggleLikePost(EntityDto<long> input)
        {
            var post = FindPost(input.Id);
            if (!post.LikedBy.Remove(CurrentUser.Id))
            {
                post.LikedBy.Add(CurrentUser.Id);
            }

            return Task.FromResult(post.LikedBy.Count);
        }

        public Task PublishConceptPost(long postId)
        {
            Publish(FindEditablePost(postId));
            return Task.CompletedTask;
        }

        private static void Publish(Post post)
        {
            if (!post.IsConcept)
            {
                throw new UserFriendlyException("This post is already published.");
            }

            post.IsConcept = false;
            post.PublishTime = DateTime.UtcNow;
        }

        public Task<List<GetGroupDto>> GetGroupsWithPostPermission()
        {
            CheckPermission("Pages.Timeline");
            return Task.FromResult(PostGroups().Select(ToGroupDto).ToList());
        }

        public Task<GetMetaDataOutputDto> GetMetaData()
        {
            CheckPermission("Pages.Timeline");
            var weekAgo = DateTime.UtcNow.AddDays(-7);
            var website = Setting("App.Tenant.WebsiteKeyIsUsed") == "True";
            return Task.FromResult(new GetMetaDataOutputDto
            {
                TenantHasIntegratedWebsite = website,
                TimelineWebsiteIntegrationIsEnabled = website,
                UrgentPostFeatureEnabled = Feature("App.UrgentPostFeature"),
                SignupRequestFeatureEnabled = Feature("App.SignUpRequestFeature"),
                PrivacyFeatureIsEnabled = Feature("App.PrivacyFeature"),
                VideoForTimelineFeatureIsEnabled = Feature("App.TimelineVideoFeature"),
                CurrentAmountOfVideoBytesThisWeek = (int)Store.Posts.Where(p => p.TenantId == CurrentUser.TenantId && !p.IsDeleted && p.CreationTime > weekAgo)
                    .SelectMany(p => p.AttachmentIds).Select(id => Store.UploadedAttachments.First(a => a.Id == id)).Where(a => a.FileType == FileType.Video).Sum(a => a.Bytes),
                MaxAmountVideoBytesFeature = (int.TryParse(Setting("App.TenantManagement.VideoMegabytesPerWeek"), out var megabytes) ? megabytes : 50) * 1024 * 1024,
                TimelineReactionsStandardOn = Setting("App.TenantManagement.TimelineReactionsStandardOn") != "false",
                ConceptPostFeatureEnabled = Feature("App.ConceptPostFeature")
            });
        }

        /// <summary>Pupils and carers of the groups, each with their privacy answer.</summary>
        public Task<List<GroupUsersPrivacyConsentsOverviewDto>> SendPrivacyConsentsOverview(List<EntityDto<long>> groupIds)
        {
            var groups = PostGroups();
            return Task.FromResult((groupIds ?? new List<EntityDto<long>>()).Select(x => groups.FirstOrDefault(g => g.Id == x.Id)
                ?? throw new UserFriendlyException("You cannot post in this group."))
                .Select(g => new GroupUsersPrivacyConsentsOverviewDto
                {
                    GroupId = g.Id,
                    GroupName = g.Name,
                    IsVisible = true,
                    UserConsents = g.Members.Where(m => m.Value == "Pupil" || m.Value == "Carer").Select(m => Store.Users.First(u => u.Id == m.Key))
                        .Select(u => new UserPrivacyConsentOverviewDto { FullName = u.FullName, Relation = g.Members[u.Id], ShowOnPortalConsent = Consent(u) })
                        .OrderBy(c => c.FullName).ToList()
                }).ToList());
        }

        public Task<long?> CreateOrUpdatePost(CreateOrUpdatePostDto input)
        {
            var post = input.Id == 0 ? null : FindEditablePost(input.Id);
            CheckPermission("Pages.Timeline");
            var allowed = PostGroups().Select(g => g.Id).ToList();
            var attachmentIds = (input.Attachments ?? new List<GetAttachmentOutputDto>()).Select(a => a.Id).ToList();
            var requests = input.SignUpRequests ?? new List<SignUpRequestDto>();
            var groupsChange = post == null || post.IsConcept;
            if (string.IsNullOrWhiteSpace(input.Title) && string.IsNullOrWhiteSpace(input.Content) && !attachmentIds.Any())
            {
                throw new UserFriendlyException("Write a message or add a file first.");
            }

            if (groupsChange && (input.GroupIds == null || !input.GroupIds.Any()))
            {
                throw new UserFriendlyException("Choose at least one group.");
            }

            if (groupsChange && input.GroupIds.Any(id => !allowed.Contains(id)))
            {
                throw new UserFriendlyException("You are not allowed to post in one of the chosen groups.");
            }

            if (attachmentIds.Any(id => !Store.UploadedAttachments.Any(a => a.Id == id && a.TenantId == CurrentUser.TenantId)))
            {
                throw new UserFriendlyException("One of the files was not uploaded.");
            }

            if (requests.Any(r => string.IsNullOrWhiteSpace(r.Request)))
            {
                throw new UserFriendlyException("A sign-up request needs a question.");
            }

            if (post == null)
            {
                post = new Post { Id = Store.NextId(), TenantId = CurrentUser.TenantId, AuthorId = CurrentUser.Id, CreationTime = DateTime.UtcNow, IsConcept = input.IsConcept };
                post.PublishTime = post.IsConcept ? (DateTime?)null : post.CreationTime;
                Store.Posts.Add(post);
            }

            // The edit page copies title and text, so they are kept as empty text rather than null.
            post.Title = input.Title ?? "";
            post.Content = input.Content ?? "";
            post.GroupIds = groupsChange ? input.GroupIds.Distinct().ToList() : post.GroupIds;
            post.AttachmentIds = attachmentIds;
            post.IsUrgent = input.IsUrgent;
            post.CommentsEnabled = input.CommentsEnabled;
            post.ShowOnIntegratedWebsite = input.ShowOnIntegratedWebsite;
            post.ExpirationDate = input.ExpirationDate?.ToUniversalTime();
            post.SignUpRequests = requests.Select(r =>
            {
                // A request kept from before keeps its answers.
                var request = post.SignUpRequests.FirstOrDefault(x => x.Id == r.Id) ?? new PostSignUpRequest { Id = Store.NextId() };
                request.Request = r.Request;
                request.MaximumSignUps = r.MaximumSignUps;
                request.Share = r.Share;
                return request;
            }).ToList();

            if (post.IsConcept && !input.IsConcept)
            {
                Publish(post);
            }

            return Task.FromResult<long?>(post.Id);
        }

        public async Task UpdateAndPublishConceptPost(CreateOrUpdatePostDto input)
        {
            if (!FindEditablePost(input.Id).IsConcept)
            {
                throw new UserFriendlyException("This post is already published.");
            }

            input.IsConcept = false;
            await CreateOrUpdatePost(input);
        }

        public Task RemovePost(EntityDto<long> input)
        {
            FindEditablePost(input.Id).IsDeleted = true;
            return Task.CompletedTask;
        }

        private GetCommentsOutputDto Comments(Post post)
        {
            return new GetCommentsOutputDto
            {
                Comments = post.Comments.OrderBy(c => c.CreationTime).Select(c => new CommentDto
                {
                    Id = c.Id,
                    Content = c.Content,
                    CreationTime = c.CreationTime,
                    AuthorProfilePicture = Picture(c.UserId),
                    Editable = c.UserId == CurrentUser.Id
                }).ToList(),
                AmountsOfComments = post.Comments.Count
            };
        }

        public Task<GetCommentsOutputDto> CreateComment(CreateCommentDto input)
        {
            var post = FindPost(input.PostId);
            if (!post.CommentsEnabled || post.IsConcept)
            {
                throw new UserFriendlyException("Comments are not possible on this post.");
            }

            if (string.IsNullOrWhiteSpace(input.Content))
            {
                throw new UserFriendlyException("A comment cannot be empty.");
            }

            post.Comments.Add(new PostComment { Id = Store.NextId(), UserId = CurrentUser.Id, Content = input.Content, CreationTime = DateTime.UtcNow });
            return Task.FromResult(Comments(post));
        }

        public Task<GetCommentsOutputDto> GetAllComments(EntityDto<long> input)
        {
            return Task.FromResult(Comments(FindPost(input.Id)));
        }

        /// <summary>The comment and its post, as far as the user may see them.</summary>
        private (Post, PostComment) FindComment(long id)
        {
            var post = Store.Posts.FirstOrDefault(p => p.Comments.Any(c => c.Id == id)) ?? throw new UserFriendlyException("This comment does not exist or was removed.");
            post = FindPost(post.Id);
            return (post, post.Comments.First(c => c.Id == id));
        }

        public Task UpdateComment(UpdateCommentDto input)
        {
            var (_, comment) = FindComment(input.Id);
            if (comment.UserId != CurrentUser.Id)
            {
                throw new UserFriendlyException("You can only change your own comments.");
            }

            if (string.IsNullOrWhiteSpace(input.Content))
            {
                throw new UserFriendlyException("A comment cannot be empty.");
            }

            comment.Content = input.Content;
            return Task.CompletedTask;
        }

        public Task RemoveComment(EntityDto<long> input)
        {
            var (post, comment) = FindComment(input.Id);
            if (comment.UserId != CurrentUser.Id && !CanEdit(post))
            {
                throw new UserFriendlyException("You can only remove your own comments.");
            }

            post.Comments.Remove(comment);
            return Task.CompletedTask;
        }

        /// <summary>The counts show to everyone when the request is shared, else to the author alone.</summary>
        private GetPostSignUpRequestOutputDto ToSignUpDto(Post post, PostSignUpRequest request, bool maximumReached)
        {
            var yes = request.Count(1);
            return new GetPostSignUpRequestOutputDto
            {
                Id = request.Id,
                Request = request.Request,
                MaximumSignUps = request.MaximumSignUps,
                Share = request.Share,
                Choice = request.Answers.TryGetValue(CurrentUser.Id, out var choice) ? choice : (int?)null,
                SignUpsAmount = request.Share || CanEdit(post) ? yes : (int?)null,
                SignUpsLeft = request.MaximumSignUps.HasValue ? Math.Max(0, request.MaximumSignUps.Value - yes) : (int?)null,
                MaximumReachedDuringSignUp = maximumReached
            };
        }

        public Task<GetPostSignUpRequestOutputDto> CreateOrUpdateUserToSignUpRequest(GetUserToSignUpRequestOutputDto input)
        {
            var owner = Store.Posts.FirstOrDefault(p => p.SignUpRequests.Any(r => r.Id == input.RequestId)) ?? throw new UserFriendlyException("This sign-up request does not exist.");
            var post = FindPost(owner.Id);
            var request = post.SignUpRequests.First(r => r.Id == input.RequestId);
            if (post.IsConcept || post.ExpirationDate < DateTime.UtcNow)
            {
                throw new UserFriendlyException("Signing up for this post is closed.");
            }

            if (input.Choice < 1 || input.Choice > 3)
            {
                throw new UserFriendlyException("Answer yes, no or maybe.");
            }

            var full = input.Choice == 1 && request.Answers.GetValueOrDefault(CurrentUser.Id) != 1 && request.Count(1) >= request.MaximumSignUps;
            if (!full)
            {
                request.Answers[CurrentUser.Id] = input.Choice;
            }

            return Task.FromResult(ToSignUpDto(post, request, full));
        }

        public Task<List<GetPostSignUpRequestOverviewOutputDto>> GetSignUpRequestsOverview(long postId)
        {
            var post = FindPost(postId);
            if (!CanEdit(post))
            {
                throw new UserFriendlyException("Only the author can see who signed up.");
            }

            return Task.FromResult(post.SignUpRequests.Select(r => new GetPostSignUpRequestOverviewOutputDto
            {
                Id = r.Id,
                Request = r.Request,
                CountYes = r.Count(1),
                CountNo = r.Count(2),
                CountMayBe = r.Count(3),
                Responses = r.Answers.Select(a => (User: Store.Users.First(u => u.Id == a.Key), Choice: a.Value)).Select(a => new GetPostSignUpRequestOverviewResponseDto
                {
                    Parent = a.User.FullName,
                    Email = a.User.EmailAddress,
                    PhoneNumber = a.User.PhoneNumber,
                    Children = Store.ChildLinks.Where(l => l.CarerId == a.User.Id && post.GroupIds.Any(g => Store.Groups.First(x => x.Id == g).Members.ContainsKey(l.PupilId)))
                        .Select(l => Store.Users.First(u => u.Id == l.PupilId).FullName).ToList(),
                    Choice = a.Choice
                }).OrderBy(x => x.Parent).ToList()
            }).ToList());
        }
    }
}
