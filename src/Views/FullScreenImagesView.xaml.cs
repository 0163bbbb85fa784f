using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Shows a post's or message's media full screen.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FullScreenImagesView : IXamarinView
    {
        public FullScreenImagesView()
        {
            InitializeComponent();
        }
    }
}
