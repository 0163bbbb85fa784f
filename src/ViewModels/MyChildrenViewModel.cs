/*
 * Loads the current user's profile through the profile service and maps its children into a
 * bindable collection. It then reads the privacy feature flag from the application configuration.
 * That flag picks the explanation text and decides whether tapping a child opens privacy settings
 * for that child's Id. Adding a child opens the link-child modal.
 */
#region

using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Abp.Web.Models.AbpUserConfiguration;
using Ralvavik.Belnetix.Authorization.Users.Profile;
using Ralvavik.Belnetix.Authorization.Users.Profile.Dto;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Models.PrivacySettings;
using Ralvavik.Belnetix.Services.Navigation;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views;

#endregion

namespace Ralvavik.Belnetix.ViewModels;

public class MyChildrenViewModel : XamarinViewModel
{
    private readonly IApplicationContext _applicationContext;

    private readonly IProfileAppService _profileAppService;
    private ICommand _addChildCommand;
    private ICommand _childTappedCommand;
    private ObservableCollection<MyChildrenModel> _children;
    /// <summary>
    /// False until InitializeAsync finds the flag set to "true". Before that, or when the key is
    /// absent, taps do nothing and the no-privacy explanation shows.
    /// </summary>
    private bool _hasPrivacyFeature;

    /// <summary>
    /// Created on first read and cached by ??=, so every binding gets the same command instance.
    /// </summary>
    public ICommand AddChildCommand =>
        _addChildCommand ??= new AsyncCommandWithErrorTracking(AddChild);

    public ICommand ChildTappedCommand =>
        _childTappedCommand ??= new AsyncCommandWithErrorTracking<MyChildrenModel>(ChildTapped);

    public ObservableCollection<MyChildrenModel> Children
    {
        get => _children;
        set => SetProperty(ref _children, value);
    }

    public bool HasPrivacyFeature
    {
        get => _hasPrivacyFeature;
        // MyChildrenExplanation is computed from this flag and has no setter of its own, so its
        // change is raised here to make bindings re-read the text.
        set => SetProperty(ref _hasPrivacyFeature, value, () => { RaisePropertyChanged(() => MyChildrenExplanation); });
    }

    public string MyChildrenExplanation =>
        HasPrivacyFeature
            ? L.Localize("MyChildrenExplanation")
            : L.Localize("MyChildrenExplanationNoPrivacy");

    public MyChildrenViewModel(IProfileAppService profileAppService, INavigationService navigationService,
        IApplicationContext applicationContext)
    {
        _profileAppService = profileAppService;
        _applicationContext = applicationContext;

        navigationService.ViewVariable = null;
    }

    public override async Task InitializeAsync(object navigationData)
    {
        await SetBusyAsync(async () =>
        {
            await WebRequestExecuter.Execute(async () => await _profileAppService.GetCurrentUserProfileForEdit(),
                result =>
                {
                    Children = ObjectMapper.Map<ObservableCollection<MyChildrenModel>>(result.Children);

                    return Task.CompletedTask;
                });
        });

        // Read only after the profile request step completes. The comparison is ordinal and
        // case-sensitive, so only the exact string "true" enables the feature, and "True" would
        // not.
        if (_applicationContext.Configuration.Features.AllFeatures.TryGetValue("App.PrivacyFeature",
                out var privacyFeature))
        {
            HasPrivacyFeature = privacyFeature.Value == "true";
        }
    }

    private Task ChildTapped(MyChildrenModel child) =>
        HasPrivacyFeature
            ? NavigationService.SetDetailPageAsync(typeof(PrivacySettingsView), child.Id, true)
            : Task.CompletedTask;

    private Task AddChild() =>
        ModalService.ShowModalAsync<LinkChildView>(null);
}
