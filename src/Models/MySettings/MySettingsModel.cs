/*
 * Plain settings entry: title, icon, target view type, command and navigation parameter, with no
 * change notification.
 */
using System;
using System.Windows.Input;

namespace Ralvavik.Belnetix.Models.MySettings
{
    public class MySettingsModel
    {
        public string Title { get; set; }
        public string Icon { get; set; }

        public Type ViewType { get; set; }

        public ICommand ActionCommand { get; set; }

        public object NavigationParameter { get; set; }
    }
}
