/*
 * Runs a wizard that imports the users of one source group, and optionally its posts, into an
 * existing group of this app. The current screen is a set of boolean flags that the views bind to.
 * NextCommand advances and GoBackCommand steps back by clearing one flag and setting another, and
 * InputValid tells the view whether Next may be used on the current screen. Along the way the
 * credentials fetch the source groups, the chosen group fetches its users, the user's ticks narrow
 * ImportUsers, and the check screen posts everything to the import endpoint. InitializeAsync must
 * run first, because it sets the target group id and name that later steps read.
 */
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Import;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Abp.Application.Services.Dto;
using Abp.Extensions;
using MvvmHelpers;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.ViewModels.Base;
using Xamarin.Forms;
using Ralvavik.Belnetix.Models.Import;
using Acr.UserDialogs;
using Ralvavik.Belnetix.Localization;
using Newtonsoft.Json;
using Microsoft.AppCenter.Analytics;
using Ralvavik.Belnetix.Views.Timeline;

namespace Ralvavik.Belnetix.ViewModels.Import
{
    public class ImportViewModel : XamarinViewModel
    {
        #region Variables

        private ICommand _nextCommand = null;
        private ICommand _goBackCommand = null;
        private ICommand _checkedChangedCommand = null;
        private ICommand _invertUserSelectionCommand = null;

        private string _password;
        private string _emailAddress;
        private string _belnetixGroupName;

        /// <summary>
        /// Next and GoBack clear one of these screen flags and set another. Most setters re-raise
        /// InputValid, so the Next button's enabled state follows each screen change.
        /// </summary>
        private bool _showDefaultButtons;
        private bool _showPickGroupScreen;
        private bool _showCredentialsScreen;
        private bool _showUserSelectionScreen;
        private bool _showImportPostsScreen;
        /// <summary>
        /// ImportPosts and DoNotImportPosts are separate flags, and DoNotImportPosts starts true.
        /// Their setters do not raise InputValid; HandleCheckChanged re-raises it.
        /// </summary>
        private bool _importPosts;
        private bool _showCheckScreen;
        private bool _showDoneScreen;

        /// <summary>
        /// Target group id, set from the navigation parameter in InitializeAsync and sent as
        /// ExistingGroupId in the final import request.
        /// </summary>
        private long _groupId;
        /// <summary>
        /// Set by GetUsersFromKlasbord from the single ticked group. The check-screen request reads
        /// its Name and SourceKey, so the pick-group step must have run before the final import.
        /// </summary>
        private ImportGroupModel _selectedKlasbordGroup;

        private readonly IKlasbordImportAppService _klasbordImportAppService;
        private readonly IAccessTokenManager _accessTokenManager;

        #endregion

        #region Commands

        /// <summary>
        /// Each command is created on first access and cached in its backing field, so every read
        /// returns the same instance.
        /// </summary>
        public ICommand NextCommand => _nextCommand ?? (_nextCommand = new AsyncCommandWithErrorTracking(Next));
        public ICommand GoBackCommand => _goBackCommand ?? (_goBackCommand = new AsyncCommandWithErrorTracking(GoBack));
        public ICommand CheckedChangedCommand => _checkedChangedCommand ?? (_checkedChangedCommand = new Command(HandleCheckChanged));

        public ICommand InvertUserSelectionCommand => _invertUserSelectionCommand ??
                                                      (_invertUserSelectionCommand = new Command(InvertUserSelection));

        #endregion

        #region Properties

        public string Password
        {
            get => _password;
            // Changing either credential re-evaluates InputValid, which on the credentials screen
            // needs both values to be non-blank.
            set => SetProperty(ref _password, value, () => RaisePropertyChanged(() => InputValid));
        }

        public string EmailAddress
        {
            get => _emailAddress;
            set => SetProperty(ref _emailAddress, value, () => RaisePropertyChanged(() => InputValid));
        }

        public ObservableRangeCollection<ImportGroupModel> Groups
        {
            get => _groups;
            set => SetProperty(ref _groups, value, () => RaisePropertyChanged(() => InputValid));
        }

        public ObservableRangeCollection<ImportUserDto> MatchedUsers
        {
            get => _matchedUsers;
            set => SetProperty(ref _matchedUsers, value, () => RaisePropertyChanged(() => HasMatchedUsers));
        }

        public ObservableRangeCollection<ImportUserDto> NewImportUsers
        {
            get => _newImportUsers;
            set => SetProperty(ref _newImportUsers, value, () => RaisePropertyChanged(() => HasNewUsers));
        }

        public ObservableRangeCollection<ImportUserDto> ImportUsers
        {
            get => _importUsers;
            set => SetProperty(ref _importUsers, value);
        }

        public ObservableRangeCollection<ComboboxItemDto> ImportUsersSelection
        {
            get => _importUsersSelection;
            set => SetProperty(ref _importUsersSelection, value, () => RaisePropertyChanged(() => ImportUserCount));
        }

        public string BelnetixGroupName
        {
            get => _belnetixGroupName;
            set => SetProperty(ref _belnetixGroupName, value);
        }

        /// <summary>
        /// These read the collections directly, so they notify only when MatchedUsers or
        /// NewImportUsers is replaced through its setter, as SortImportUsers does.
        /// </summary>
        public bool HasNewUsers => NewImportUsers.Any();
        public bool HasMatchedUsers => MatchedUsers.Any();

        /// <summary>
        /// Counts ticked entries: 5 items with 3 ticked gives 3. Change is raised only when
        /// ImportUsersSelection is replaced, so toggling one item does not refresh it, but
        /// DoubleCheckText reads it afresh when it is built.
        /// </summary>
        public int ImportUserCount => ImportUsersSelection.Count(u => u.IsSelected);

        public bool ShowIntroScreen
        {
            get => _showIntroScreen;
            set => SetProperty(ref _showIntroScreen, value, () => RaisePropertyChanged(() => InputValid));
        }

        public bool ShowDefaultButtons
        {
            get => _showDefaultButtons;
            set => SetProperty(ref _showDefaultButtons, value);
        }

        public bool ShowPickGroupScreen
        {
            get => _showPickGroupScreen;
            set => SetProperty(ref _showPickGroupScreen, value, () => RaisePropertyChanged(() => InputValid));
        }

        public bool ShowCredentialsScreen
        {
            get => _showCredentialsScreen;
            set => SetProperty(ref _showCredentialsScreen, value, () => RaisePropertyChanged(() => InputValid));
        }

        public bool ShowUserSelectionScreen
        {
            get => _showUserSelectionScreen;
            set => SetProperty(ref _showUserSelectionScreen, value, () => RaisePropertyChanged(() => InputValid));
        }

        public bool ShowImportPostsScreen
        {
            get => _showImportPostsScreen;
            set => SetProperty(ref _showImportPostsScreen, value, () => RaisePropertyChanged(() => InputValid));
        }

        public bool ImportPosts
        {
            get => _importPosts;
            set => SetProperty(ref _importPosts, value);
        }

        public bool DoNotImportPosts
        {
            get => _doNotImportPosts;
            set => SetProperty(ref _doNotImportPosts, value);
        }

        public bool ShowCheckScreen
        {
            get => _showCheckScreen;
            set => SetProperty(ref _showCheckScreen, value, () => RaisePropertyChanged(() => InputValid));
        }

        public bool ShowDoneScreen
        {
            get => _showDoneScreen;
            set => SetProperty(ref _showDoneScreen, value);
        }

        public string InvertUserSelectionText
        {
            get => _invertUserSelectionText;
            set => SetProperty(ref _invertUserSelectionText, value);
        }

        public string DoubleCheckText
        {
            get => _doubleCheckText;
            set => SetProperty(ref _doubleCheckText, value);
        }

        // Input
        public bool InputValid
        {
            // Checks the screen flags in wizard order and answers for the first one that is set.
            // The intro, user-selection, check and done screens never block Next. The pick-group
            // screen needs at least one ticked group, and the import-posts screen needs one of the
            // two post choices. With no flag set it returns false.
            get
            {
                // Intro screen
                if (ShowIntroScreen)
                    return true;

                // Show credentials
                if (ShowCredentialsScreen)
                    return !string.IsNullOrWhiteSpace(EmailAddress) &&
                           !string.IsNullOrWhiteSpace(Password);

                // Show group selection
                if (ShowPickGroupScreen)
                    return Groups.Any(g => g.IsSelected);

                // Show user selection
                if (ShowUserSelectionScreen)
                    return true;

                // Show import posts screen
                if (ShowImportPostsScreen)
                    return ImportPosts || DoNotImportPosts;

                if (ShowCheckScreen || ShowDoneScreen)
                    return true;

                return false;
            }
        }

        // Collections
        private ObservableRangeCollection<ImportGroupModel> _groups = new ObservableRangeCollection<ImportGroupModel>();
        private ObservableRangeCollection<ImportUserDto> _matchedUsers = new ObservableRangeCollection<ImportUserDto>();
        private ObservableRangeCollection<ImportUserDto> _newImportUsers = new ObservableRangeCollection<ImportUserDto>();
        private ObservableRangeCollection<ImportUserDto> _importUsers = new ObservableRangeCollection<ImportUserDto>();
        private ObservableRangeCollection<ComboboxItemDto> _importUsersSelection = new ObservableRangeCollection<ComboboxItemDto>();
        /// <summary>
        /// The wizard starts on the intro screen with "do not import posts" chosen, and every user
        /// starts ticked, which matches the toggle button's initial "select none" text.
        /// </summary>
        private bool _showIntroScreen = true;
        private bool _doNotImportPosts = true;
        private string _invertUserSelectionText = L.Localize("ImportSelectNone");
        private string _doubleCheckText = L.Localize("ImportDoubleCheckExplanation");

        #endregion

        public ImportViewModel(
            IKlasbordImportAppService klasbordImportAppService,
            IAccessTokenManager accessTokenManager)
        {
            _klasbordImportAppService = klasbordImportAppService;
            _accessTokenManager = accessTokenManager;
        }

        #region Methods

        /// <summary>
        /// groupId arrives as the navigation parameter and is converted to long. The group name
        /// fetched here is later formatted into DoubleCheckText. InputValid is raised at the end so
        /// the bound Next button reflects the intro screen, which is always valid.
        /// </summary>
        public override async Task InitializeAsync(object groupId)
        {
            _groupId = Convert.ToInt64(groupId);
            BelnetixGroupName = await _klasbordImportAppService.GetBelnetixGroupName(_groupId);
            PageAdded();

            RaisePropertyChanged(() => InputValid);
        }

        public override void PageAdded()
        {
            base.PageAdded();
            // Registers this view model in NavigationService.ViewModels after the base
            // registration.
            NavigationService.ViewModels.Add(this);
        }

        /// <summary>
        /// Ticking a group or a post option changes state that does not raise InputValid by itself,
        /// so this command re-raises it to refresh the Next button.
        /// </summary>
        private void HandleCheckChanged() => RaisePropertyChanged(() => InputValid);

        /// <summary>
        /// Runs under SetBusyAsync and handles one screen per call. Each branch returns, so flags
        /// set by one branch are not picked up by a later branch in the same call. Where a step
        /// depends on a web request, the screen flags are switched only inside the result callback.
        /// </summary>
        private Task Next() => SetBusyAsync(async () =>
        {
            if (ShowIntroScreen)
            {
                // Change screen to credentials screen
                ShowIntroScreen = false;
                ShowCredentialsScreen = true;
                ShowDefaultButtons = true;

                return;
            }

            if (ShowCredentialsScreen)
            {
                // Check credentials and get Klasbord groups
                await WebRequestExecuter.Execute(
                    async () => await _klasbordImportAppService.GetGroupsFromKlasbord(EmailAddress, Password),
                    result =>
                    {
                        // Maps the returned groups into ImportGroupModel items for the pick list;
                        // replacing Groups through its setter raises InputValid.
                        Groups = ObjectMapper.Map<ObservableRangeCollection<ImportGroupModel>>(result);

                        // Change screen to groups selection
                        ShowPickGroupScreen = true;
                        // The pick screen is set before the credentials flag is cleared. Both
                        // setters raise InputValid, and only the second evaluation reaches the
                        // pick-group rule, which stays false until a group is ticked.
                        ShowCredentialsScreen = false;

                        return Task.CompletedTask;

                    });

                return;
            }

            // GetUsersFromKlasbord switches to the user-selection screen itself, inside its result
            // callback.
            if (ShowPickGroupScreen)
            {
                // Get users from Klasbord
                await GetUsersFromKlasbord();

                return;
            }

            if (ShowUserSelectionScreen)
            {
                // Change selection screen to import posts screen
                await BuildImportUsers();
                // BuildImportUsers has already narrowed ImportUsers to the ticked users, so the
                // final request sends only those.
                ShowUserSelectionScreen = false;
                ShowImportPostsScreen = true;

                return;
            }

            if (ShowImportPostsScreen)
            {
                // Change screen to check screen
                ShowImportPostsScreen = false;
                ShowCheckScreen = true;
                ShowDefaultButtons = false;
                // The summary text uses the count of ticked users and the target group name, and
                // the wording depends on whether posts will be imported. Default buttons stay
                // hidden on this screen and on the done screen.
                DoubleCheckText = ImportPosts
                    ? L.Localize("ImportDoubleCheckExplanationWithPosts", ImportUserCount, BelnetixGroupName)
                    : L.Localize("ImportDoubleCheckExplanation", ImportUserCount, BelnetixGroupName);
                return;
            }

            if (ShowCheckScreen)
            {
                /* Save and merge users into Belnetix using timeout. WebRequestExecuter is not used
                 * because it cannot be configured beyond the default timeout which is not long enough
                 * for this request.
                 */
                try
                {
                    // Any loading overlay already showing is replaced by one with its own message
                    // for the long-running import.
                    UserDialogs.Instance.HideLoading();
                    UserDialogs.Instance.ShowLoading(L.Localize("ProcessingImport"));

                    // Create input for the request
                    var input = new ImportFromKlasbordInputDto
                    {
                        ImportGroups = new List<ImportGroupDto>
                        {
                            new ImportGroupDto
                            {
                                // The source group is merged into the existing group from
                                // InitializeAsync rather than creating a new group.
                                ExistingGroupId = _groupId,
                                IsMatchedBySourceKey = false,
                                Name = _selectedKlasbordGroup.Name,
                                NewGroup = false,
                                SourceKey = _selectedKlasbordGroup.SourceKey
                            }
                        },
                        ImportUsers = ImportUsers.ToList(),
                        ImportPosts = ImportPosts
                    };

                    // Send request
                    using (var client = new HttpClient())
                    {
                        // The five-minute timeout applies only to this client instance.
                        client.Timeout = TimeSpan.FromSeconds(300);
                        var content = new StringContent(JsonConvert.SerializeObject(input), Encoding.UTF8, "application/json");
                        // EnsureEndsWith adds a slash only when BaseUrl lacks one, so a base URL
                        // with or without a trailing slash yields exactly one separator before the
                        // path.
                        var url = ApiUrlConfig.BaseUrl.EnsureEndsWith('/') + "api/services/app/KlasbordImport/ImportFromKlasbordMatchUsersAndGroups";

                        var request = new HttpRequestMessage(HttpMethod.Post, url);
                        // The header is built by hand here, with the access token URL-escaped and
                        // sent as a bearer token.
                        request.Headers.Add("Authorization", "bearer " + Uri.EscapeDataString(_accessTokenManager.GetAccessToken()));

                        request.Content = content;
                        var response = await client.SendAsync(request);

                        // On a non-success status the screen flags are left unchanged, so the
                        // wizard stays on the check screen after the alert.
                        if (response.IsSuccessStatusCode)
                        {
                            // Change screen to done screen
                            ShowCheckScreen = false;
                            ShowDoneScreen = true;
                        }
                        else
                        {
                            // Track AppCenter event
                            try
                            {
                                // The analytics call sits in its own try, so a tracking failure
                                // cannot skip the alert that follows.
                                var dict = new Dictionary<string, string>
                                {
                                    { "Belnetix group id", _groupId.ToString() },
                                    { "Klasbord 2019 group name", _selectedKlasbordGroup.Name },
                                    { "Selected Klasbord 2019 source key", _selectedKlasbordGroup.SourceKey },
                                    { "Response status code", response.StatusCode.ToString() },
                                    { "Response reason", response.ReasonPhrase }
                                };

                                Analytics.TrackEvent("KlasbordImport/ImportFromKlasbordMatchUsersAndGroups failed", dict);
                            }
                            catch (Exception) { /* continue with normal flow */ }

                            // Generic error
                            UserDialogs.Instance.Alert(L.Localize("AnErrorOccurred"));
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception from building or sending the request is rethrown as a new
                    // Exception carrying only the original message, and it propagates out of Next
                    // to the command.
                    throw new Exception(e.Message);
                }

                return;
            }

            // This is the last branch, so it needs no return. It closes the modal before switching
            // the detail page.
            if (ShowDoneScreen)
            {
                // Close modal and navigate too timeline
                await ModalService.CloseModalAsync();
                await NavigationService.SetDetailPageAsync(typeof(TimelineView));
            }
        });

        /// <summary>
        /// Splits ImportUsers into two display lists. Matched lists source-key matches first, then
        /// email matches, meaning users with an ExistingUserId but no source-key match. New takes
        /// users flagged NewUser or lacking an ExistingUserId. For example, NewUser false with a
        /// null ExistingUserId goes to new, and an ExistingUserId of 7 without a source-key match
        /// goes to matched.
        /// </summary>
        private void SortImportUsers()
        {
            // Get all Belnetix users which are also found in Klasbord, their source key is matched (prio 1)
            var matchedUsers = new ObservableRangeCollection<ImportUserDto>(ImportUsers.Where(u => u.IsMatchedBySourceKey));

            // Add all Belnetix users which are also used in Klasbord based on their email address (prio 2)
            matchedUsers.AddRange(ImportUsers.Where(u => u.ExistingUserId.HasValue && !u.IsMatchedBySourceKey));

            // Add to the list
            MatchedUsers = new ObservableRangeCollection<ImportUserDto>(matchedUsers);

            // Get all users from Klasbord which haven't been matched to Belnetix users
            NewImportUsers = new ObservableRangeCollection<ImportUserDto>(ImportUsers.Where(u => u.NewUser || !u.ExistingUserId.HasValue && !u.NewUser));
        }

        /// <summary>
        /// Builds the checkbox list for the user-selection screen, one ticked item per user.
        /// SourceKey is used as Value so BuildImportUsers can map the ticks back to users.
        /// </summary>
        private void BuildImportUsersSelectionObject(List<ImportUserDto> importUsers)
        {
            // Import
            var importUsersSelection = importUsers
                .Select(iu => new ComboboxItemDto
                {
                    DisplayText = iu.FullName,
                    IsSelected = true,
                    Value = iu.SourceKey
                })
                .ToList();

            // Update observable range collection
            ImportUsersSelection = new ObservableRangeCollection<ComboboxItemDto>(importUsersSelection);
        }

        /// <summary>
        /// Rebuilds ImportUsers from the ticked items in their list order. For each Value, the
        /// first user with that SourceKey is taken, and First throws if no user matches.
        /// </summary>
        private Task BuildImportUsers() => SetBusyAsync(() =>
        {
            // Filter out users which were deselected
            var selectedUsers = ImportUsersSelection
                .Where(iu => iu.IsSelected)
                .ToList();

            // Add all users which are selected to the NewImportUsers which is send to the API
            var newImportUsers = new List<ImportUserDto>();
            foreach (var importUser in selectedUsers)
            {
                // Get user back from the initial import users list
                var user = ImportUsers.First(iu => iu.SourceKey == importUser.Value);
                newImportUsers.Add(user);
            }

            // Overwrites the full list with the chosen subset; this subset is what the final
            // import request sends. Going back afterwards therefore has to fetch the users again.
            ImportUsers = new ObservableRangeCollection<ImportUserDto>(newImportUsers);

            // Sort import users
            SortImportUsers();

            return Task.CompletedTask;

        });

        /// <summary>
        /// Returns without a request and without changing screens when no group is ticked or the
        /// ticked group has no source key. ImportPosts is sent with whatever value the flag holds
        /// at this point.
        /// </summary>
        private Task GetUsersFromKlasbord()
        {
            // Get group
            _selectedKlasbordGroup = Groups.SingleOrDefault(g => g.IsSelected);
            if (_selectedKlasbordGroup == null || _selectedKlasbordGroup.SourceKey == null)
                return Task.CompletedTask;

            // Import
            var input = new ImportFromKlasbordDto
            {
                ImportPosts = ImportPosts,
                Groups = new List<string> {_selectedKlasbordGroup.SourceKey}
            };

            // Get users from Klasbord
            return WebRequestExecuter.Execute(
                async () => await _klasbordImportAppService.ImportFromKlasbord(input),
                result =>
                {
                    // Both the full user list and a fresh, all-ticked selection are rebuilt from
                    // the response, so any earlier ticks are discarded.
                    ImportUsers = new ObservableRangeCollection<ImportUserDto>(result.ImportUsers);

                    BuildImportUsersSelectionObject(result.ImportUsers);

                    // Change screen to users selection with users which couldn't be automatched from Klasbord to Belnetix
                    ShowPickGroupScreen = false;
                    ShowUserSelectionScreen = true;

                    return Task.CompletedTask;

                });

        }

        /// <summary>
        /// If any item is unticked, every item becomes ticked; otherwise every item becomes
        /// unticked. For example, 4 items with 1 unticked end with 4 ticked and the button reads
        /// "select none", while 4 ticked end with 0 and "select all". An empty list sets the
        /// "select all" text. New items are built and the collection is replaced so the setter
        /// raises ImportUserCount.
        /// </summary>
        private void InvertUserSelection()
        {
            // Get current selection and invert it
            var isSelect = ImportUsersSelection.FirstOrDefault(iu => !iu.IsSelected) != null;

            // Update user selection
            var importUsersSelection = ImportUsersSelection
                .Select(iu => new ComboboxItemDto
                {
                    DisplayText = iu.DisplayText,
                    IsSelected = isSelect,
                    Value = iu.Value
                })
                .ToList();

            // Update observable range collection
            ImportUsersSelection = new ObservableRangeCollection<ComboboxItemDto>(importUsersSelection);

            // Change text for button
            InvertUserSelectionText = isSelect ? L.Localize("ImportSelectNone") : L.Localize("ImportSelectAll");
        }

        /// <summary>
        /// Unlike Next, these branches do not return. Each branch moves to a screen whose check has
        /// already run, because the branches are ordered from the first screen to the last, so one
        /// call steps back exactly one screen. The intro branch closes the modal instead, and no
        /// branch handles the done screen.
        /// </summary>
        private Task GoBack() => SetBusyAsync(async () =>
        {
            if (ShowIntroScreen)
                await ModalService.CloseModalAsync();

            if (ShowCredentialsScreen)
            {
                ShowCredentialsScreen = false;
                // Hides the default buttons again, mirroring Next, which shows them when leaving
                // the intro screen.
                ShowDefaultButtons = false;
                ShowIntroScreen = true;
            }

            if (ShowPickGroupScreen)
            {
                // Change screen back to credentials screen
                ShowPickGroupScreen = false;
                ShowCredentialsScreen = true;
            }

            if (ShowUserSelectionScreen)
            {
                // Change screen back to group selection screen
                ShowUserSelectionScreen = false;
                ShowPickGroupScreen = true;
            }

            if (ShowImportPostsScreen)
            {
                // Change screen back to user selection screeen
                ShowImportPostsScreen = false;
                // BuildImportUsers replaced ImportUsers with the ticked subset, so the users are
                // fetched again to restore the full list, which also resets every tick. The
                // following line sets the user-selection flag whether or not the callback ran.
                await GetUsersFromKlasbord();
                ShowUserSelectionScreen = true;
            }

            if (ShowCheckScreen)
            {
                // Change screen back to import posts screen
                ShowCheckScreen = false;
                ShowImportPostsScreen = true;
                // Restores the default buttons that Next hid when it entered the check screen.
                ShowDefaultButtons = true;
            }
        });

        #endregion
    }
}
