/*
 * Holds per-group privacy consent data for a timeline modal. PrivacyModalModel wraps a group's
 * consent overview with an expand/collapse state and a bindable collection of per-user consents.
 * UserPrivacyConsentModel turns each user's nullable portal and website consents into icon names
 * and colors. Setters that change state raise PropertyChanged for themselves and for the
 * properties computed from them.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using MvvmHelpers;
using Ralvavik.Belnetix.PrivacySettings.Dto;
using Ralvavik.Belnetix.Timeline.Dto;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.Models.Timeline
{
    public class PrivacyModalModel : GroupUsersPrivacyConsentsOverviewDto, INotifyPropertyChanged
    {
        private bool _isExpanded;
        /// <summary>
        /// Changing IsExpanded also notifies CaretIcon, because CaretIcon is computed from it and
        /// has no setter; setting true makes bindings reread CaretIcon and get "fas-caret-up".
        /// </summary>
        public bool IsExpanded { get => _isExpanded; set { _isExpanded = value; OnPropertyChanged("IsExpanded"); OnPropertyChanged("CaretIcon"); } }
        public string CaretIcon { get => IsExpanded ? "fas-caret-up" : "fas-caret-down"; }

        private ObservableRangeCollection<UserPrivacyConsentModel> _userPrivacy = new ObservableRangeCollection<UserPrivacyConsentModel>();
        public ObservableRangeCollection<UserPrivacyConsentModel> UserPrivacy
        {
            get => _userPrivacy;
            set
            {
                _userPrivacy = value;
                OnPropertyChanged("UserPrivacy");
                // Runs only when the whole collection is replaced, not when items are added to the
                // existing one, and is skipped if no command was assigned.
                ForceUpdateSizeCommand?.Execute(null);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public ICommand ForceUpdateSizeCommand { get; set; }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class UserPrivacyConsentModel : UserPrivacyConsentOverviewDto, INotifyPropertyChanged
    {
        public string PortalConsentIcon { get => DetermineConsentIcon(ShowOnPortalConsent); }
        public string WebsiteConsentIcon { get => DetermineConsentIcon(ShowOnWebsiteConsent); }
        public Color PortalConsentIconColor { get => DetermineConsentIconColor(ShowOnPortalConsent); }
        public Color WebsiteConsentIconColor { get => DetermineConsentIconColor(ShowOnWebsiteConsent); }

        /// <summary>
        /// Three-state mapping: null gets the question icon, true the check icon, false the times
        /// icon.
        /// </summary>
        private string DetermineConsentIcon(bool? consent)
        {
            if (consent == null)
            {
                return "fas-question-circle";
            }
            return consent.Value ? "fas-check-circle" : "fas-times-circle";
        }

        /// <summary>
        /// Uses the same three states as the icon; each key must exist in
        /// Application.Current.Resources and hold a Color, or the lookup or cast fails.
        /// </summary>
        private Color DetermineConsentIconColor(bool? consent)
        {
            if (consent == null)
            {
                return (Color)Application.Current.Resources["DigiGray"];
            }
            return consent.Value ? (Color)Application.Current.Resources["DigiGreen"] : (Color)Application.Current.Resources["DigiBrightRed"];
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
