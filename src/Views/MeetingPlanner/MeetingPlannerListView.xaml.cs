/*
 * Page loading its XAML at runtime; transient registration gives each resolve its own instance.
 */
using Abp.Dependency;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.MeetingPlanner
{
	[XamlCompilation(XamlCompilationOptions.Skip)]
	public partial class MeetingPlannerListView : ContentPage, IXamarinView, ITransientDependency
	{
		public MeetingPlannerListView ()
		{
			InitializeComponent ();
		}
	}
}
