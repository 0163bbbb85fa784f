/*
 * Page whose XAML is parsed at runtime; as a transient dependency each resolve builds a new
 * instance.
 */
using Abp.Dependency;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.AbsenceReporter
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class AbsenceReporterCreateView : ContentPage, IXamarinView, ITransientDependency
    {
        public AbsenceReporterCreateView()
        {
            InitializeComponent();
        }
    }
}
