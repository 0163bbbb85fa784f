/*
 * Builds the page from its build-time compiled XAML; the constructor does nothing more.
 */
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Sends a problem report.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProblemReportView : IXamarinView
    {
        public ProblemReportView()
        {
            InitializeComponent();
        }
    }
}
