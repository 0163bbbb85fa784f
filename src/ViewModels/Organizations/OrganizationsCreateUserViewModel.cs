/*
 * Runs the first onboarding step, in which the user picks an organization type and then the
 * organization itself. Loading the page subscribes to OrganizationAdded and fills the type picker
 * from GetMetaData. Picking a type opens the search modal, and the organization chosen there comes
 * back as a message. CheckSelectedOrganization either short-circuits for a brand-new "other"
 * organization or asks the server to check the code. GoToCreateView then looks up the name and
 * replaces the main page with the existing-tenant or new-tenant registration view. PageRemoved
 * drops the subscription.
 */
using Abp.Application.Services.Dto;
using Abp.ObjectMapping;
using MvvmHelpers;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Extensions;
using Ralvavik.Belnetix.Onboarding;
using Ralvavik.Belnetix.Onboarding.Dto;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views;
using Ralvavik.Belnetix.Views.Organizations;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Ralvavik.Belnetix.ViewModels.Organizations
{
    [Preserve(AllMembers = true)]
    public class OrganizationsCreateUserViewModel : XamarinViewModel
    {
        public ICommand GoBackCommand => _goBackCommand ??=
            new AsyncHttpRequestCommand(GoBack);
        ICommand _goBackCommand;

        public ICommand PickerChangedCommand => _pickerChangedCommand ??=
            new AsyncCommandWithErrorTracking<FocusEventArgs>(PickerChanged);
        ICommand _pickerChangedCommand;

        public ObservableRangeCollection<ComboboxItemDto> OrganizationTypes
        {
            get => _organizationTypes;
            set => SetProperty(ref _organizationTypes, value);
        }
        ObservableRangeCollection<ComboboxItemDto> _organizationTypes = new ObservableRangeCollection<ComboboxItemDto>();

        /// <summary>
        /// This flag is derived rather than stored, so the setter of SelectedOrganizationType
        /// raises it explicitly.
        /// </summary>
        public bool OrganizationTypeSelected
        {
            get => SelectedOrganizationType != null;
        }

        public ComboboxItemDto SelectedOrganizationType
        {
            get => _selectedOrganizationType;
            set => SetProperty(ref _selectedOrganizationType, value, () => RaisePropertyChanged(() => OrganizationTypeSelected));
        }
        /// <summary>
        /// The initial item is non-null, so OrganizationTypeSelected reads true until
        /// InitializeAsync clears the selection.
        /// </summary>
        ComboboxItemDto _selectedOrganizationType = new ComboboxItemDto();

        public string OrganizationId
        {
            get => _organizationId;
            set => SetProperty(ref _organizationId, value);
        }
        private string _organizationId;

        private readonly IOnboardingAppService _onboardingAppService;

        public OrganizationsCreateUserViewModel(IOnboardingAppService onboardingAppService)
        {
            _onboardingAppService = onboardingAppService;
        }

        public override Task InitializeAsync(object navigationData)
        {
            // Subscribes before the metadata request, so modal messages are received even while
            // the types are still loading.
            PageAdded();

            return WebRequestExecuter.Execute(() => _onboardingAppService.GetMetaData(),
                result =>
                {
                    OrganizationTypes = ObjectMapper.Map<ObservableRangeCollection<ComboboxItemDto>>(result);
                    // Clearing the selection after the load leaves the picker empty and makes
                    // OrganizationTypeSelected false.
                    SelectedOrganizationType = null;
                    return Task.CompletedTask;
                });
        }

        public Task GoBack()
        {
            return NavigationService.GoBackAsync();
        }

        public override void PageAdded()
        {
            base.PageAdded();
            NavigationService.ViewModels.Add(this);

            // The subscription is keyed on this instance and accepts only OrganizationSearchDto
            // messages sent by the search modal view model. The handler fires and forgets the
            // check, so Send on the modal's side returns without waiting for the server.
            MessagingCenter.Instance.SubscribeSafe<OrganizationsSearchModalViewModel, OrganizationSearchDto>(this, MessagingCenterKeys.OrganizationAdded, (sender, selectedOrganization) =>
            {
                CheckSelectedOrganization(selectedOrganization).SafeFireAndForgetWithErrorTracking();
            });
        }

        public override void PageRemoved()
        {
            // Uses the same sender type, payload type and key as PageAdded, so no further modal
            // messages reach this page.
            MessagingCenter.Unsubscribe<OrganizationsSearchModalViewModel, OrganizationSearchDto>(this,
                MessagingCenterKeys.OrganizationAdded);
        }

        private Task PickerChanged(FocusEventArgs args)
        {
            // The cast assumes the focus event came from a Picker, and a null selection means
            // nothing was picked, so nothing happens.
            var picker = (Picker)args.VisualElement;
            if (picker.SelectedItem != null)
            {
                SelectedOrganizationType = (ComboboxItemDto)picker.SelectedItem;

                // The type's Value code becomes the modal's navigation data, where InitializeAsync
                // turns it into a string.
                return ModalService.ShowModalAsync<OrganizationsSearchModalView>(SelectedOrganizationType.Value);
            }

            return Task.CompletedTask;
        }

        private Task CheckSelectedOrganization(OrganizationSearchDto search)
        {
            return SetBusyAsync(() =>
            {
                // The pair Id "new" and type "3" comes from the modal's create-new button. No
                // server check is made, and CodeAlreadyInUse is false, so this path ends in the
                // new-tenant view. OrganizationId is not set here, so the name lookup is skipped
                // unless an earlier pick left it set.
                if (search.Id == "new" && search.Type == "3")
                {
                    var checkCode = new OrganizationCodeValidDto()
                    {
                        CodeValid = true,
                        CodeAlreadyInUse = false,
                        IsBrin = false,
                        SchoolIsMooClient = false,
                        TypeIsOther = true
                    };

                    return GoToCreateView(checkCode);
                }

                // int.Parse throws if Type is not numeric; the modal sends the type code it was
                // opened with.
                return WebRequestExecuter.Execute(
                    () => _onboardingAppService.CheckSelectedOrganization(search.Id, int.Parse(search.Type)),
                    result =>
                    {
                        // OrganizationId is stored before GoToCreateView, because that method
                        // reads it to look up the organization name.
                        OrganizationId = search.Id;

                        return GoToCreateView(result);
                    }, null, null, true);
            });
        }

        private async Task GoToCreateView(OrganizationCodeValidDto checkCode)
        {
            // The name stays an empty string whenever OrganizationId is null.
            var name = "";

            if (OrganizationId != null)
            {
                await WebRequestExecuter.Execute(
                    async () => await _onboardingAppService.GetOrganizationNameById(OrganizationId, int.Parse(SelectedOrganizationType.Value)),
                    result => {
                        name = result;
                        return Task.CompletedTask;
                    });
            }

            var input = new OrganizationDataDto() 
            { 
                TenantName = name, 
                SchoolIsMooClient = checkCode.SchoolIsMooClient, 
                Code = checkCode.Code, 
                TypeIsOther = checkCode.TypeIsOther,
                TenantId = checkCode.TenantId
            };

            // CodeAlreadyInUse decides the target view. For example, a new "other" organization
            // with CodeAlreadyInUse false goes to the new-tenant view, where input.Type is also
            // set to "3".
            if (checkCode.CodeAlreadyInUse)
            {
                await NavigationService.SetMainPage<OrganizationsCreateUserExistingTenantView>(input);
            }
            else
            {
                input.Type = SelectedOrganizationType.Value;
                await NavigationService.SetMainPage<OrganizationsCreateNewTenantView>(input);
            } 
        }
    }
}
