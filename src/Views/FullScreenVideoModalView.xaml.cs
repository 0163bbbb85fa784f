using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Plays one video full screen.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FullScreenVideoModalView : IXamarinView
    {
        public FullScreenVideoModalView()
        {
            InitializeComponent();
        }
    }
}
