/*
 * Shows the customer's contact details and offers actions on them. InitializeAsync fetches the
 * contact information through the settings service and maps it into Model. The three commands open
 * the website in a browser, start an email to the listed address, or open the phone dialer with
 * the listed number. Each action reads Model, so it relies on the data loaded during
 * initialization.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.CustomerSettings;
using Ralvavik.Belnetix.Models.CustomerSettings;
using Ralvavik.Belnetix.SchoolSettings;
using Ralvavik.Belnetix.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.ViewModels
{
    public class ContactViewModel : XamarinViewModel
    {
        #region Fields
        private ICommand _openWebsiteCommand;
        private ICommand _sendEmailCommand;
        private ICommand _phoneCommand;

        private readonly ICustomerSettingsAppService _customerSettingsAppService;

        /// <summary>
        /// Set only by InitializeAsync from the mapped service result. The commands read its
        /// Website, Email and PhoneNumber.
        /// </summary>
        private ContactModel _model;
        #endregion

        #region Access / Mutator methods
        public ICommand OpenWebsiteCommand
        {
            get => _openWebsiteCommand ??= new AsyncCommandWithErrorTracking(OpenWebsite);
        }

        public ICommand SendEmailCommand
        {
            get => _sendEmailCommand ??= new AsyncCommandWithErrorTracking(SendEmail);
        }

        public ICommand PhoneCommand
        {
            // Opening the dialer is synchronous, so this uses a plain Command rather than the
            // async error-tracking command the other two use.
            get => _phoneCommand ??= new Command(Phone);
        }

        public ContactModel Model
        {
            get => _model;
            set => SetProperty(ref _model, value);
        }
        # endregion

        #region Constructor
        public ContactViewModel(ICustomerSettingsAppService customerSettingsAppService)
        {
            _customerSettingsAppService = customerSettingsAppService;
        }

        public override Task InitializeAsync(object navigationData)
        {
            // The fetch runs inside SetBusyAsync. The result is mapped through ObjectMapper, so
            // the view binds to ContactModel rather than to the service's type.
            return SetBusyAsync(() => WebRequestExecuter.Execute(async () => await _customerSettingsAppService.GetContactInformation(),
                result =>
                {
                    Model = ObjectMapper.Map<ContactModel>(result);
                    return Task.CompletedTask;
                }
            ));
        }
        #endregion

        #region Private methods
        private Task OpenWebsite()
        {
            return Browser.OpenAsync(Model.Website);
        }

        private Task SendEmail()
        {
            // The message carries only the recipient, and the user fills in the subject and body
            // in the mail composer.
            var recipients = new List<string> { Model.Email };
            return Email.ComposeAsync(new EmailMessage
            {
                To = recipients
            });
        }

        private void Phone()
        {
            PhoneDialer.Open(Model.PhoneNumber);
        }
        #endregion
    }
}
