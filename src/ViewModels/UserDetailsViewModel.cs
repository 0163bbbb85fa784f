using System.Threading.Tasks;
using Ralvavik.Belnetix.Models.Users;
using Ralvavik.Belnetix.ViewModels.Base;

namespace Ralvavik.Belnetix.ViewModels
{
    /// <summary>
    /// Shows the user tapped in the users list, which is passed as the navigation parameter.
    /// </summary>
    public class UserDetailsViewModel : XamarinViewModel
    {
        private UserListModel _user;

        public UserListModel User
        {
            get => _user;
            set => SetProperty(ref _user, value);
        }

        public override Task InitializeAsync(object navigationData)
        {
            User = (UserListModel)navigationData;
            return Task.CompletedTask;
        }
    }
}
