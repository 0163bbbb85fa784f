/*
 * Lets a user ask for their school codes by email. The send command posts the entered address to
 * the account service while the view shows as busy; on success it shows a localized confirmation
 * and then closes the modal. The back command only closes the modal. IsForgotSchoolCodeEnabled is
 * computed from two properties, so each of their setters re-raises it.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Ralvavik.Belnetix.Authorization.Accounts;
using Ralvavik.Belnetix.Authorization.Accounts.Dto;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.ViewModels.Base;

namespace Ralvavik.Belnetix.ViewModels
{
    public class ForgotSchoolCodeViewModel : XamarinViewModel
    {
        private ICommand _sendForgotSchoolCodeCommand;
        private ICommand _goBackCommand;

        private string _emailAddress;
        private readonly IAccountAppService _accountAppService;
        private bool _isEmailAddressValid = true;

        /// <summary>
        /// Created on first read and then reused, so every binding gets the same command instance.
        /// </summary>
        public ICommand SendForgotSchoolCodeCommand =>
            _sendForgotSchoolCodeCommand ?? (_sendForgotSchoolCodeCommand = new AsyncHttpRequestCommand(SendForgotSchoolCodeAsync));
        public ICommand GoBackCommand => _goBackCommand ?? (_goBackCommand = new AsyncHttpRequestCommand(GoBack));

        public string EmailAddress
        {
            get => _emailAddress;
            // The callback re-raises IsForgotSchoolCodeEnabled because that getter reads
            // EmailAddress; without it a bound button would not follow what the user types.
            set => SetProperty(ref _emailAddress, value, () => RaisePropertyChanged(() => IsForgotSchoolCodeEnabled));
        }

        public bool IsEmailAddressValid
        {
            get => _isEmailAddressValid;
            set => SetProperty(ref _isEmailAddressValid, value, () => RaisePropertyChanged(() => IsForgotSchoolCodeEnabled));
        }

        /// <summary>
        /// Input of only whitespace, such as "  ", counts as empty and keeps the action disabled.
        /// Validity starts as true, so until something sets it false only the emptiness check
        /// matters.
        /// </summary>
        public bool IsForgotSchoolCodeEnabled => !string.IsNullOrWhiteSpace(EmailAddress) && IsEmailAddressValid;

        public ForgotSchoolCodeViewModel(IAccountAppService accountAppService)
        {
            _accountAppService = accountAppService;
        }

        private Task SendForgotSchoolCodeAsync()
        {
            // WebRequestExecuter runs the request and takes ForgotSchoolCodeMailSentAsync as its
            // success callback; SetBusyAsync wraps the whole call, including that callback.
            return SetBusyAsync(() => WebRequestExecuter.Execute(() => _accountAppService.SendSchoolCodesForEmailAddress(new SendSchoolCodesInput
            {
                EmailAddress = EmailAddress
            }), ForgotSchoolCodeMailSentAsync));
        }

        private async Task ForgotSchoolCodeMailSentAsync()
        {
            // The alert is awaited before the modal closes, so the modal stays open until the user
            // dismisses the message. The address is passed as an argument to the localized message
            // text.
            await UserDialogs.Instance.AlertAsync(L.Localize("SchoolCodeForgotMailSentMessage", EmailAddress), L.Localize("MailSent"), L.Localize("Ok"));

            await ModalService.CloseModalAsync();
        }

        private Task GoBack()
        {
            return ModalService.CloseModalAsync();
        }
    }
}
