/*
 * Page whose XAML is parsed at runtime; as a transient dependency each resolve builds a fresh
 * instance.
 */
using Abp.Dependency;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.MeetingPlanner
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class MeetingPlannerDetailView : ContentPage, IXamarinView, ITransientDependency
    {
        public MeetingPlannerDetailView()
        {
            InitializeComponent();
        }
    }
}
