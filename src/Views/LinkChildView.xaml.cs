using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Modal that links a child or group by activation code.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkChildView : IXamarinView
    {
        public LinkChildView()
        {
            InitializeComponent();
        }
    }
}
