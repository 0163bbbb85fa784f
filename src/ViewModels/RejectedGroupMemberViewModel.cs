/*
 * Shows a localised message naming the group that declined a registration, taken from the app's
 * custom configuration, and offers a command that opens the link-child view modally.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.ViewModels
{
    public class RejectedGroupMemberViewModel : XamarinViewModel
    {
        private readonly IApplicationContext _applicationContext;
        private string _rejectedGroupMemberMessage;

        /// <summary>
        /// The command is rebuilt on every read rather than cached.
        /// </summary>
        public ICommand GoToLinkGroupCommand => new AsyncCommandWithErrorTracking(GoToLinkGroup);

        public string RejectedGroupMemberMessage
        {
            get => _rejectedGroupMemberMessage;
            set
            {
                // Change is raised on every set, even when the value has not changed.
                _rejectedGroupMemberMessage = value;
                RaisePropertyChanged(() => RejectedGroupMemberMessage);
            }
        }

        public RejectedGroupMemberViewModel(IApplicationContext applicationContext)
        {
            _applicationContext = applicationContext;
        }

        public override Task InitializeAsync(object navigationData)
        {
            // A missing key or a null value gives an empty group name, so the localised message is
            // still formatted.
            var groupName = _applicationContext.Configuration.Custom.ContainsKey("RegistrationDeclinedGroupName") ?
                _applicationContext.Configuration.Custom["RegistrationDeclinedGroupName"]?.ToString() ?? string.Empty : string.Empty;

            RejectedGroupMemberMessage = L.Localize("RejectedGroupMemberMessage", groupName);
            
            return Task.CompletedTask;
        }

        public async Task GoToLinkGroup()
        {
            await ModalService.ShowModalAsync<LinkChildView>(null);
        }
    }
}
