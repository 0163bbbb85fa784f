/*
 * Constructs the modal page from its build-time compiled XAML; the class holds no other code.
 */
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Shows a flash message.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlashMessageModalView : IXamarinView
    {
        public FlashMessageModalView()
        {
            InitializeComponent();
        }
    }
}
