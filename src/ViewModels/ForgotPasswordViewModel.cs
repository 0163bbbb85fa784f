/*
 * Sends a password-reset email for a tenant. InitializeAsync keeps the tenancy name passed as
 * navigation data. The view binds EmailAddress and IsEmailAddressValid, and
 * IsForgotPasswordEnabled combines the two to gate sending. SendForgotPasswordAsync posts the
 * address and tenancy name to the account service, and on success an alert is shown before the
 * modal closes.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Castle.Core.Internal;
using Ralvavik.Belnetix.Authorization.Accounts;
using Ralvavik.Belnetix.Authorization.Accounts.Dto;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.ViewModels.Base;

namespace Ralvavik.Belnetix.ViewModels
{
    public class ForgotPasswordViewModel : XamarinViewModel
    {
        #region Fields
        private ICommand _sendForgotPasswordCommand;
        private ICommand _goBackCommand;

        private string _emailAddress;
        private string _tenancyName;

        /// <summary>
        /// Starts true, so until something marks the address invalid, sending depends only on
        /// whether an address has been entered.
        /// </summary>
        private bool _isEmailAddressValid = true;

        private readonly IAccountAppService _accountAppService;
        #endregion

        #region Access / Mutator methods
        public ICommand SendForgotPasswordCommand
        {
            get => _sendForgotPasswordCommand ??= new AsyncHttpRequestCommand(SendForgotPasswordAsync);
        }

        public ICommand GoBackCommand
        {
            get => _goBackCommand ??= new AsyncHttpRequestCommand(GoBack);
        }

        public string EmailAddress
        {
            get => _emailAddress;
            set => SetProperty(ref _emailAddress, value, () =>
            {
                // IsForgotPasswordEnabled has no backing field, so each input it reads raises its
                // change notification by hand when that input changes.
                RaisePropertyChanged(() => IsForgotPasswordEnabled);
            });
        }

        public bool IsEmailAddressValid
        {
            get => _isEmailAddressValid;
            set => SetProperty(ref _isEmailAddressValid, value, () =>
            {
                RaisePropertyChanged(() => IsForgotPasswordEnabled);
            });
        }

        public bool IsForgotPasswordEnabled
        {
            get => IsEmailAddressValid && !EmailAddress.IsNullOrEmpty();
        }
        #endregion

        #region Constructor
        public ForgotPasswordViewModel(IAccountAppService accountAppService)
        {
            _accountAppService = accountAppService;
        }

        public override Task InitializeAsync(object navigationData)
        {
            // The navigation data must be non-null here, since ToString is called on it directly.
            _tenancyName = navigationData.ToString();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Send a password reset mail to the user's email address
        /// Used backend: AccountAppService.SendPasswordResetCode
        /// </summary>
        private Task SendForgotPasswordAsync()
        {
            return SetBusyAsync(() => WebRequestExecuter.Execute(async () => await _accountAppService.SendPasswordResetCode(new SendPasswordResetCodeInput
            {
                EmailAddress = EmailAddress,
                TenantName = _tenancyName
            }),
                PasswordResetMailSentAsync,
                null,
                null,
                true));
        }

        private async Task PasswordResetMailSentAsync()
        {
            // The alert is awaited before the modal closes, so the message stays on screen until
            // the user confirms it.
            await UserDialogs.Instance.AlertAsync(L.Localize("PasswordResetMailSentMessage"), L.Localize("MailSent"), L.Localize("Ok"));
            await ModalService.CloseModalAsync();
        }

        private Task GoBack()
        {
            return ModalService.CloseModalAsync();
        }
        #endregion
    }
}
