using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Shows the school's contact details.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactView : IXamarinView
    {
        public ContactView()
        {
            InitializeComponent();
        }
    }
}
