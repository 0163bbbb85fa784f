/*
 * Page loading its XAML at runtime; transient registration gives each resolve a separate instance.
 */
using Abp.Dependency;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.Messages
{
	[XamlCompilation(XamlCompilationOptions.Skip)]
	public partial class MessageListView : ContentPage, IXamarinView, ITransientDependency
	{
		public MessageListView ()
		{
			InitializeComponent ();
		}
	}
}
