/*
 * Loads the page's layout from XAML compiled at build time; the class holds nothing else.
 */
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Lists the user's children.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyChildrenView : IXamarinView
    {
        public MyChildrenView()
        {
            InitializeComponent();
        }
    }
}
