/*
 * Builds the feedback menu and routes taps on it. InitializeAsync fills MySettingsMenuItems with
 * three localized entries. Two of them carry an ActionCommand that opens a fixed web page in the
 * system browser, and one carries a ViewType for the problem report view. MenuItemClickedCommand
 * passes the tapped entry to MenuItemClicked. That method runs the entry's command when the entry
 * has no view type, and otherwise navigates to the view as the detail page.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmHelpers;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Models.MySettings;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views;
using Xamarin.Essentials;

namespace Ralvavik.Belnetix.ViewModels
{
    public class FeedbackViewModel : XamarinViewModel
    {
        #region Fields
        private ICommand _menuItemClickedCommand;

        /// <summary>
        /// Starts empty and is replaced as a whole by GetMySettingsMenuItems, which raises one
        /// change notification for the new collection.
        /// </summary>
        private ObservableRangeCollection<MySettingsModel> _menuItems = new ObservableRangeCollection<MySettingsModel>();
        #endregion

        #region Access / Mutator methods
        public ICommand MenuItemClickedCommand
        {
            get => _menuItemClickedCommand ??= new AsyncCommandWithErrorTracking<MySettingsModel>(MenuItemClicked);
        }

        public ObservableRangeCollection<MySettingsModel> MySettingsMenuItems
        {
            get => _menuItems;
            set => SetProperty(ref _menuItems, value);
        }
        #endregion

        #region Methods
        public override Task InitializeAsync(object navigationData)
        {
            // Runs on every initialization, so the list is rebuilt rather than added to.
            GetMySettingsMenuItems();
            return Task.CompletedTask;
        }

        private Task OpenHelpArticlesUrl()
        {
            return Browser.OpenAsync(new Uri("https://help.sample-app.example/"));
        }

        private Task OpenSuggestionsUrl()
        {
            return Browser.OpenAsync(new Uri("https://portal.productboard.com/sample-vendor/sample-app/"));
        }

        private void GetMySettingsMenuItems()
        {
            // Each entry sets either ActionCommand or ViewType, never both. MenuItemClicked checks
            // which one is set to choose its path.
            var menues = new ObservableRangeCollection<MySettingsModel>
            {
                new MySettingsModel
                {
                    Title = L.Localize("HelpArticles"),
                    Icon = "md-help",
                    ActionCommand = new AsyncCommandWithErrorTracking(OpenHelpArticlesUrl),
                },
                new MySettingsModel
                {
                    Title = L.Localize("Suggestions"),
                    Icon = "md-lightbulb-outline",
                    ActionCommand = new AsyncCommandWithErrorTracking(OpenSuggestionsUrl),
                },
                new MySettingsModel
                {
                    Title = L.Localize("ReportProblem"),
                    Icon = "md-bug-report",
                    ViewType = typeof(ProblemReportView),
                }
            };

            MySettingsMenuItems = menues;
        }

        public Task MenuItemClicked(MySettingsModel clickedMenuItem)
        {
            if (clickedMenuItem.ViewType == null && clickedMenuItem.ActionCommand.CanExecute(clickedMenuItem.NavigationParameter))
            {
                // ICommand.Execute returns void, so this branch does not wait for the browser call
                // and returns a completed task.
                clickedMenuItem.ActionCommand.Execute(clickedMenuItem.NavigationParameter);
            }
            else
            {
                // The entry's NavigationParameter is passed along with the view type, and the two
                // boolean flags are forwarded as given.
                return NavigationService.SetDetailPageAsync(clickedMenuItem.ViewType, clickedMenuItem.NavigationParameter, true, true);
            }

            return Task.CompletedTask;
        }
        #endregion
    }
}
