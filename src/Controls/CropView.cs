using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.Controls
{
    /// <summary>
    /// A modal page that shows a picked photo with OK, rotate and cancel buttons. OK hands the
    /// photo's bytes and file name to the callback; cancel hands null bytes. Both close the page.
    /// Rotating turns the preview a quarter turn; the bytes are sent as the file holds them.
    /// </summary>
    public class CropView : ContentPage
    {
        private readonly string _imagePath;
        private readonly Func<byte[], string, Task> _onCropCompleted;
        private readonly Image _image;

        public CropView(string imagePath, Func<byte[], string, Task> onCropCompleted, string okText, string rotateText, string cancelText)
        {
            _imagePath = imagePath;
            _onCropCompleted = onCropCompleted;
            _image = new Image { Source = ImageSource.FromFile(imagePath), Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.FillAndExpand };

            var okButton = new Button { Text = okText };
            okButton.Clicked += async (sender, e) => await CompleteAsync(File.ReadAllBytes(_imagePath));

            var rotateButton = new Button { Text = rotateText };
            rotateButton.Clicked += (sender, e) => _image.Rotation = (_image.Rotation + 90) % 360;

            var cancelButton = new Button { Text = cancelText };
            cancelButton.Clicked += async (sender, e) => await CompleteAsync(null);

            Content = new StackLayout
            {
                Children =
                {
                    _image,
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { cancelButton, rotateButton, okButton } }
                }
            };
        }

        private async Task CompleteAsync(byte[] bytes)
        {
            await Navigation.PopModalAsync();
            await _onCropCompleted(bytes, Path.GetFileName(_imagePath));
        }
    }
}
