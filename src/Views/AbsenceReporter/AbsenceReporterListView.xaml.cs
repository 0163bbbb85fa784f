/*
 * Page with XAML loaded at runtime, since compilation is skipped; every container resolve creates
 * a separate instance.
 */
using Abp.Dependency;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.AbsenceReporter
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class AbsenceReporterListView : ContentPage, IXamarinView, ITransientDependency
    {
        public AbsenceReporterListView()
        {
            InitializeComponent();
        }
    }
}
