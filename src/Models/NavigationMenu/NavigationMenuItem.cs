/*
 * Menu entry for navigation, holding a command, title, target view type, parameter and required
 * permission name. Icon, selection, enabled state and badge visibility raise PropertyChanged.
 * FrameColor follows IsSelected, and IsGroupMenuItem is derived from ViewType.
 */
using System;
using Ralvavik.Belnetix.Views.MyGroups;
using System.Windows.Input;
using DLToolkit.Forms.Controls;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.Models.NavigationMenu
{
	public class NavigationMenuItem : System.ComponentModel.INotifyPropertyChanged
    {
		/// <summary>
		/// ActionCommand, Title, ViewType, NavigationParameter and RequiredPermissionName are plain
		/// auto-properties, so changing them after binding raises no event.
		/// </summary>
		public ICommand ActionCommand { get; set; }

		public string Title { get; set; }

        private string _icon;
        public string Icon
        {
            get => _icon;
            set
            {
                _icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }
		public Type ViewType { get; set; }
        public object NavigationParameter { get; set; }
		public string RequiredPermissionName { get; set; }


		/// <summary>
		/// Reads the two colour resources on each call, so Application.Current and both keys must
		/// be present.
		/// </summary>
		public Color FrameColor => IsSelected ? (Color)Application.Current.Resources["DigiLightGreen"] : (Color)Application.Current.Resources["WhiteColor"];
        
        private bool _isSelected;
		public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
                // FrameColor depends on IsSelected, so it is announced here as well.
                OnPropertyChanged(nameof(FrameColor));
            }
        }

        /// <summary>
        /// Starts as true, so an item is enabled unless something sets it otherwise.
        /// </summary>
        private bool _isEnabled = true;
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary>
        /// An exact type comparison: a null ViewType, or a type derived from MyGroupsListView,
        /// gives false. It is computed, so changing ViewType raises no event for it.
        /// </summary>
        public bool IsGroupMenuItem => ViewType == typeof(MyGroupsListView);

        private bool _showBadgeCount;
        public bool ShowBadgeCount
        {
            get => _showBadgeCount;
            set
            {
                _showBadgeCount = value;
                OnPropertyChanged(nameof(ShowBadgeCount));
            }
        }




        #region INotifyPropertyChanged Implementation
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
