/*
 * Backs a modal that lists the sign-up responses to a post. SignUpRequestModalModel adds an
 * expand/collapse state and a notified list of responses. Each SignUpRequestResponseModal derives
 * display text and a color from its own response data.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Posts.Dto;
using Ralvavik.Belnetix.Timeline.Dto;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.Models.Timeline
{
    public class SignUpRequestModalModel : GetPostSignUpRequestOverviewOutputDto, INotifyPropertyChanged
    {
        private bool _isExpanded;
        /// <summary>
        /// CaretIcon is computed from IsExpanded, so its change is raised here too.
        /// </summary>
        public bool IsExpanded { get => _isExpanded; set { _isExpanded = value; OnPropertyChanged("IsExpanded"); OnPropertyChanged("CaretIcon"); } }
        public string CaretIcon { get => IsExpanded ? "fas-caret-up" : "fas-caret-down"; }

        List<SignUpRequestResponseModal> _signUpRequests;
        /// <summary>
        /// Notification fires only when the list is replaced; a List&lt;T&gt; does not report added
        /// or removed items.
        /// </summary>
        public List<SignUpRequestResponseModal> SignUpRequests { get => _signUpRequests; set { _signUpRequests = value; OnPropertyChanged("SignUpRequests"); } }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class SignUpRequestResponseModal : GetPostSignUpRequestOverviewResponseDto
    {
        /// <summary>
        /// Puts each child on its own line, so two children "A" and "B" give "A\nB".
        /// </summary>
        public string ChildrenString { get => string.Join("\n", Children); }
        public bool ChildrenPresent { get => Children.Any(); }
        public Color ChoiceColor { get => DetermineConsentIconColor(Choice); }

        /// <summary>
        /// Choice 1 maps to DigiGreen and 2 to DigiBrightRed; 3, and any other value including 0,
        /// maps to DigiGray.
        /// </summary>
        private Color DetermineConsentIconColor(int choice)
        {
            switch (choice)
            {
                case 1:
                    return (Color)Application.Current.Resources["DigiGreen"];
                case 2:
                    return (Color)Application.Current.Resources["DigiBrightRed"];
                case 3:
                    return (Color)Application.Current.Resources["DigiGray"];
                default:
                    return (Color)Application.Current.Resources["DigiGray"];
            }
        }
    }
}
