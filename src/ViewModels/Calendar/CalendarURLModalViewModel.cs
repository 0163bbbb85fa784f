/*
 * Modal that fetches the user's calendar sync URL when it opens, copies it to the clipboard and
 * shows a toast. The refresh command asks for confirmation before requesting the URL again with
 * the refresh flag set. Another command opens a help article in the system browser, and back
 * closes the modal.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Abp.Threading;
using Ralvavik.Belnetix.Calendar;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Services.Modal;
using Ralvavik.Belnetix.ViewModels.Base;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;

namespace Ralvavik.Belnetix.ViewModels.Calendar
{
    public class CalendarURLModalViewModel : XamarinViewModel
    {
        private ICommand _backCommand;
        /// <summary>
        /// Uses the toolkit's plain AsyncCommand, unlike the error-tracking commands below.
        /// </summary>
        public ICommand BackCommand => _backCommand ??
                                       (_backCommand = new AsyncCommand(GoBack));
        
        private ICommand _refreshCalendarSyncUrlCommand;

        public ICommand RefreshCalendarSyncUrlCommand =>
            _refreshCalendarSyncUrlCommand ?? (_refreshCalendarSyncUrlCommand =
                new AsyncCommandWithErrorTracking(RefreshCalendarSyncUrl));
        
        private ICommand _openCalenderUrlExplanationCommand;

        public ICommand OpenCalenderUrlExplanationCommand =>
            _openCalenderUrlExplanationCommand ?? (_openCalenderUrlExplanationCommand =
                new AsyncCommandWithErrorTracking(OpenCalenderUrlExplanation));
        
        private readonly ICalendarEventViewAppService _calendarAppService;

        public CalendarURLModalViewModel(ICalendarEventViewAppService calendarAppService)
        {
            _calendarAppService = calendarAppService;
        }

        public override async Task InitializeAsync(object navigationData)
        {
            // False on open, so the service is asked for the URL without a refresh.
            await GetICalUrl(false);
        }

        /// <summary>
        /// The URL is not kept on the view model; the clipboard is its only output, and the flag is
        /// passed unchanged to the service.
        /// </summary>
        public Task GetICalUrl( bool refreshToken)
        {
            return SetBusyAsync(() => WebRequestExecuter.Execute(
                () => _calendarAppService.GetICalUrl(refreshToken),
                async result =>
                {
                    // Copy the url to the clipboard and show a message to the user
                    await Clipboard.SetTextAsync(result);
                    UserDialogs.Instance.Toast(L.Localize("CopiedUrlToClipboard"));
                }));
        }
        
        private async Task GoBack()
        {
            await ModalService.CloseModalAsync();
        }

        private async Task RefreshCalendarSyncUrl()
        {
            // Null title; the request is sent only when the user confirms with OK.
            if (await UserDialogs.Instance.ConfirmAsync(L.Localize("RefreshCalendarSyncUrlWarning"), null,
                    L.Localize("Ok"), L.Localize("cancel")))
            {
                await GetICalUrl(true);
            }
        }
        
        private Task OpenCalenderUrlExplanation()
        {
            // Opens the fixed help address with the platform's default handler.
            return Launcher.OpenAsync(new Uri("https://docs.example/article/146-de-kalender"));
        }
    }
}
