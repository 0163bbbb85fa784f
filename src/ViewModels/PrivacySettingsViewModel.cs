/*
 * Edits one user's list of privacy questions. InitializeAsync stores the user id from the
 * navigation data and fetches that user's settings. The Yes and No commands change a single model
 * in memory only. Saving maps the whole list back to DTOs, sends it with the same id, and then
 * shows a toast and goes back. Nothing reaches the server until the save command runs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Abp.Application.Services.Dto;
using Acr.UserDialogs;
using MvvmHelpers;
using Ralvavik.Belnetix.Authorization.Users.Profile;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Models.PrivacySettings;
using Ralvavik.Belnetix.PrivacySettings.Dto;
using Ralvavik.Belnetix.ViewModels.Base;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.ViewModels
{
    /// <summary>
    /// Loads and saves the privacy answers of one user: the signed-in user (settings menu) or one
    /// of the user's children (my children). The navigation parameter is that user's id.
    /// </summary>
    public class PrivacySettingsViewModel : XamarinViewModel
    {
        private readonly IProfileAppService _profileAppService;
        private ObservableRangeCollection<PrivacySettingsModel> _privacySettings = new ObservableRangeCollection<PrivacySettingsModel>();
        private ICommand _answerYesCommand;
        private ICommand _answerNoCommand;
        private ICommand _savePrivacySettingsCommand;
        /// <summary>
        /// Set once in InitializeAsync and reused by the save, so loading and saving address the
        /// same user.
        /// </summary>
        private long _userId;

        /// <summary>
        /// Sets only this flag on the tapped model; the command itself does not touch IsNoSelected.
        /// </summary>
        public ICommand AnswerYesCommand => _answerYesCommand ??= new Command<PrivacySettingsModel>(setting => setting.IsYesSelected = true);

        public ICommand AnswerNoCommand => _answerNoCommand ??= new Command<PrivacySettingsModel>(setting => setting.IsNoSelected = true);

        public ICommand SavePrivacySettingsCommand => _savePrivacySettingsCommand ??= new AsyncHttpRequestCommand(SavePrivacySettings);

        public ObservableRangeCollection<PrivacySettingsModel> PrivacySettings
        {
            get => _privacySettings;
            set => SetProperty(ref _privacySettings, value);
        }

        public PrivacySettingsViewModel(IProfileAppService profileAppService)
        {
            _profileAppService = profileAppService;
        }

        public override Task InitializeAsync(object navigationData)
        {
            // The data must be a boxed long. A boxed int throws InvalidCastException, and null
            // throws NullReferenceException on unboxing.
            _userId = (long)navigationData;

            return SetBusyAsync(() => WebRequestExecuter.Execute(() => _profileAppService.GetPrivacySettings(new EntityDto<long>(_userId)), result =>
            {
                PrivacySettings = new ObservableRangeCollection<PrivacySettingsModel>(ObjectMapper.Map<List<PrivacySettingsModel>>(result));
                return Task.CompletedTask;
            }));
        }

        private Task SavePrivacySettings()
        {
            // The input is built before the busy period starts, from the answers as they stand at
            // that moment.
            var input = new UpdatePrivacySettingsInput
            {
                UserId = _userId,
                Settings = ObjectMapper.Map<List<UserPrivacySettingsDto>>(PrivacySettings)
            };

            return SetBusyAsync(() => WebRequestExecuter.Execute(() => _profileAppService.UpdatePrivacySettings(input), () =>
            {
                UserDialogs.Instance.Toast(L.Localize("SavedSuccessfully"));
                return NavigationService.GoBackAsync();
            }));
        }
    }
}
