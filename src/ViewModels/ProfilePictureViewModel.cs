/*
 * Shows a profile picture from the bytes passed as navigation data, with a command that closes the
 * modal.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.ViewModels.Base;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.ViewModels
{
    public class ProfilePictureViewModel : XamarinViewModel
    {
        private ICommand _closeCommand;
        private ImageSource _photo;

        public ICommand CloseCommand =>
            _closeCommand ?? (_closeCommand = new AsyncCommandWithErrorTracking(ModalService.CloseModalAsync));

        public ImageSource Photo
        {
            get => _photo;
            set => SetProperty(ref _photo, value);
        }

        public override Task InitializeAsync(object navigationData)
        {
            // The cast throws if navigationData is not a byte array. The factory creates a new
            // stream on every call, so the image can be read more than once.
            var profilePictureBytes = (byte[])navigationData;
            Photo = ImageSource.FromStream(() => new System.IO.MemoryStream(profilePictureBytes));

            return Task.CompletedTask;
        }
    }
}
