/*
 * Constructs the page from its compiled XAML; the class has no code beyond that.
 */
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Shows a profile picture.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePictureView : IXamarinView
    {
        public ProfilePictureView()
        {
            InitializeComponent();
        }
    }
}
