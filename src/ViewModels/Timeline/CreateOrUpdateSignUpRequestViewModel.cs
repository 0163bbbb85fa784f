/*
 * Backs a modal form for creating or editing one sign-up request. InitializeAsync copies the
 * passed model into a fresh SignUpRequest and marks it new when it has no Index. Save and Delete
 * persist nothing themselves. They close the modal and publish the request over MessagingCenter as
 * "SaveSignUpRequest" or "DeleteSignUpRequest", so a subscriber elsewhere applies the change. Save
 * publishes only after Validate passes, and Delete only after the user confirms.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using Xamarin.Forms;
using Acr.UserDialogs;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.UI;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Models.Timeline;
using Ralvavik.Belnetix.Validations;

namespace Ralvavik.Belnetix.ViewModels.Timeline
{
    public class CreateOrUpdateSignUpRequestViewModel : XamarinViewModel
    {
        private ICommand _closeCommand;
        private ICommand _saveCommand;
        private ICommand _deleteCommand;

        private bool _isNew = false;
        private TimelineCreateOrEditSignUpRequestModel _signUpRequest = default;

        /// <summary>
        /// Each command is created on first read and cached in its field, so bindings always get
        /// the same instance.
        /// </summary>
        public ICommand CloseCommand => _closeCommand ?? (_closeCommand = new AsyncCommandWithErrorTracking(CloseModalAsync));
        public ICommand SaveCommand => _saveCommand ?? (_saveCommand = new AsyncCommandWithErrorTracking(Save));
        public ICommand DeleteCommand => _deleteCommand ?? (_deleteCommand = new AsyncCommandWithErrorTracking(Delete));

        public bool IsNew
        {
            get => _isNew;
            set => SetProperty(ref _isNew, value);
        }

        public TimelineCreateOrEditSignUpRequestModel SignUpRequest
        {
            get => _signUpRequest;
            set => SetProperty(ref _signUpRequest, value);
        }

        public override Task InitializeAsync(object navigationData)
        {
            IsNew = false;
            // navigationData must be a TimelineCreateOrEditSignUpRequestModel. A null value makes
            // the member reads below throw, and any other type makes the cast throw.
            var input = (TimelineCreateOrEditSignUpRequestModel)navigationData;

            // Edits made through the form land on this new instance, not on the object the caller
            // passed in.
            SignUpRequest = new TimelineCreateOrEditSignUpRequestModel
            {
                Request = input.Request,
                Share = input.Share,
                Index = input.Index,
                Id = input.Id,
                MaximumSignUpsString = input.MaximumSignUpsString
            };

            // A missing Index means the request is new. Any value, including 0, marks an existing
            // one.
            if (!SignUpRequest.Index.HasValue)
            {
                IsNew = true;
            }

            return Task.CompletedTask;
        }

        private async Task Save()
        {
            if (!Validate(SignUpRequest)) return;

            // The close call is awaited before Send, so subscribers receive the request only after
            // the modal has closed.
            await ModalService.CloseModalAsync();
            MessagingCenter.Instance.Send(this, "SaveSignUpRequest", SignUpRequest);
        }

        private async Task Delete()
        {
            var confirm = await UserDialogs.Instance.ConfirmAsync(L.Localize("SignUpRequestRemoveConfirm"), null, L.Localize("Yes"), L.Localize("cancel"));
            if (confirm)
            {
                MessagingCenter.Instance.Send(this, "DeleteSignUpRequest", SignUpRequest);
                await ModalService.CloseModalAsync();
            }
        }

        private static bool Validate(TimelineCreateOrEditSignUpRequestModel input)
        {
            // A null limit passes this check. A limit of 0 or -3 fails with a warning, and 1 goes
            // on to the annotation checks.
            if (input.MaximumSignUps != null && input.MaximumSignUps <= 0)
            {
                UserDialogHelper.Warn(
                    L.Localize("MaximumSignUpRequestAtLeastOne"),
                    LocalizationSource.RemoteTranslation);

                return false;
            }

            // Annotation errors are shown together as one consolidated warning rather than one
            // message per field.
            var validate = DataAnnotationsValidator.Validate(input);
            if (!validate.IsValid)
            {
                UserDialogHelper.Warn(validate.ConsolidatedMessage, LocalizationSource.RemoteTranslation);
                return false;
            }

            return true;
        }

        private Task CloseModalAsync()
        {
            return ModalService.CloseModalAsync();
        }
    }
}
