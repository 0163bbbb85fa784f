using Ralvavik.Belnetix.Controls;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Page des promotions.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class YearbookView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public YearbookView()
        {
            // Creates the page's controls from the XAML compiled at build time.
            InitializeComponent();
        }
    }
}
