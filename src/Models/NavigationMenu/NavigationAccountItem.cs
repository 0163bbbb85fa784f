using DLToolkit.Forms.Controls;
using FFImageLoading.Forms;
using System;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.Models.NavigationMenu
{
    /// <summary>
    /// Bindable account entry for the navigation menu. It holds an index, a profile picture, a
    /// tenant name and a full name, and each setter raises PropertyChanged even when the value is
    /// unchanged. FrameColor has no field of its own: it is derived from IsCurrentAccount, so
    /// setting that flag raises events for both names.
    /// </summary>
    public class NavigationAccountItem : System.ComponentModel.INotifyPropertyChanged
    {
        private int _index;
        private bool _isCurrentAccount;
        private DataUrlImageSource _profilePicture;
        private string _tenantName;
        private string _fullName;

        public int Index
        {
            get => _index;
            set
            {
                _index = value;
                OnPropertyChanged(nameof(Index));
            }
        }

        /// <summary>
        /// Looks up the colour in the application resources on every read, so Application.Current
        /// must be set and both keys must exist there before a binding reads this.
        /// </summary>
        public Color FrameColor => IsCurrentAccount ? (Color)Application.Current.Resources["DigiLightGreen"] : (Color)Application.Current.Resources["WhiteColor"];

        public bool IsCurrentAccount
        {
            get => _isCurrentAccount;
            set
            {
                _isCurrentAccount = value;
                OnPropertyChanged(nameof(IsCurrentAccount));
                // FrameColor has no setter, so this event is the only way bindings learn that the
                // frame colour changed.
                OnPropertyChanged(nameof(FrameColor));
            }
        }

        public DataUrlImageSource ProfilePicture
        {
            get => _profilePicture;
            set
            {
                _profilePicture = value;
                OnPropertyChanged(nameof(ProfilePicture));
            }
        }

        public string TenantName
        {
            get => _tenantName;
            set
            {
                _tenantName = value;
                OnPropertyChanged(nameof(TenantName));
            }
        }

        public string FullName
        {
            get => _fullName;
            set
            {
                _fullName = value;
                OnPropertyChanged(nameof(FullName));
            }
        }


        #region INotifyPropertyChanged Implementation    


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The setters here pass their names explicitly with nameof, so the CallerMemberName
        /// default is not relied on.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
