/*
 * Shows the message after registration as a reusable view: Email, Message and MessageType are
 * bindable, and whenever any of them changes the label text is rebuilt from their current values.
 * Bindings in the XAML point at the view itself, so hosts set these properties rather than
 * supplying a binding context. GoToLogin resolves the navigation service from the container and
 * makes the login view the main page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralvavik.Belnetix.Core.Dependency;
using Ralvavik.Belnetix.Services.Navigation;
using Ralvavik.Belnetix.Extensions;
using Ralvavik.Belnetix.Localization;

namespace Ralvavik.Belnetix.Views.Common
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class SuccessfulRegistration : ContentView
    {
        /// <summary>
        /// Defaults to empty, so a message built before Email is set holds an empty address.
        /// </summary>
        public static readonly BindableProperty EmailProperty = BindableProperty.Create(
            nameof(Email),
            typeof(string),
            typeof(Controls.LabelSection),
            string.Empty);

        public static readonly BindableProperty MessageProperty = BindableProperty.Create(
            nameof(Message),
            typeof(string),
            typeof(Controls.LabelSection),
            string.Empty);

        /// <summary>
        /// The default ConfirmEmail has no case of its own below and takes the plain message.
        /// </summary>
        public static BindableProperty MessageTypeProperty = BindableProperty.Create(
            nameof(MessageType),
            typeof(MessageTypeEnum),
            typeof(SuccessfulRegistration),
            MessageTypeEnum.ConfirmEmail);

        public string Email
        {
            get => (string) GetValue(EmailProperty);
            set => SetValue(EmailProperty, value);
        }

        public string Message
        {
            get => (string) GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public MessageTypeEnum MessageType
        {
            get => (MessageTypeEnum) GetValue(MessageTypeProperty);
            set => SetValue(MessageTypeProperty, value);
        }

        public SuccessfulRegistration()
        {
            InitializeComponent();

            // Ties the bindings inside ContentLayout to this view's properties, in place of any
            // context inherited from the host.
            ContentLayout.BindingContext = this;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Rebuilding for these three only keeps unrelated changes, such as layout or
            // visibility, from recomputing the text.
            if (propertyName == EmailProperty.PropertyName ||
                propertyName == MessageProperty.PropertyName ||
                propertyName == MessageTypeProperty.PropertyName)
            {
                BuildSuccessfulRegistrationLabel();
            }
        }

        private void BuildSuccessfulRegistrationLabel()
        {
            var messageText = string.Empty;
            switch (MessageType)
            {
                case MessageTypeEnum.ConfirmEmailWithActivationPending:
                    messageText = L.Localize("SuccessfulRegistrationMessageWithPending", Email);
                    break;
                case MessageTypeEnum.Custom:
                    // Custom shows Message in the HTML label; the plain label is hidden and left
                    // with empty text.
                    SuccessfulRegistrationLabel.IsVisible = false;
                    SuccessfulRegistrationHtmlLabel.Text = Message;
                    break;
                default:
                    messageText = L.Localize("SuccessfulRegistrationMessage", Email);
                    break;
            }

            SuccessfulRegistrationLabel.Text = messageText;
        }

        public void GoToLogin(object sender, EventArgs e)
        {
            var navigationService = DependencyResolver.IocManager.Resolve<INavigationService>();
            // Not awaited; errors from the navigation go through the error-tracking extension
            // instead of reaching the tap handler.
            navigationService.SetMainPage<LoginView>().SafeFireAndForgetWithErrorTracking();
        }
    }
}
