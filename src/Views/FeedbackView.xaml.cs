/*
 * Builds the page from its XAML, which is compiled at build time; the class adds no logic of its
 * own.
 */
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Feedback menu.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedbackView : IXamarinView
    {
        public FeedbackView()
        {
            InitializeComponent();
        }
    }
}
