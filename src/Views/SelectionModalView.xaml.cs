using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Pick-list modal: a tap on a row chooses it (single) or toggles it (multi).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectionModalView : IXamarinView
    {
        public SelectionModalView()
        {
            InitializeComponent();
        }
    }
}
