/*
 * Page with XAML parsed at runtime rather than compiled; each container resolve creates a new
 * instance.
 */
using Abp.Dependency;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.MeetingPlanner
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class MeetingPlannerSlotDateView : ContentPage, IXamarinView, ITransientDependency
    {
        public MeetingPlannerSlotDateView()
        {
            InitializeComponent();
        }
    }
}
