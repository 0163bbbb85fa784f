/*
 * XAML page parsed at runtime; registered as transient, so each resolve yields a new page.
 */
using Abp.Dependency;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.Calendar
{
	[XamlCompilation(XamlCompilationOptions.Skip)]
	public partial class CalendarCreateOrEditView : ContentPage, IXamarinView, ITransientDependency
	{
		public CalendarCreateOrEditView ()
		{
			InitializeComponent ();
		}
	}
}
