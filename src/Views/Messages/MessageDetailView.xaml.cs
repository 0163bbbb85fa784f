/*
 * XAML page parsed at runtime; registered as transient, so each resolve yields a new page.
 */
using Abp.Dependency;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.Messages
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class MessageDetailView : ContentPage, IXamarinView, ITransientDependency
    {
        public MessageDetailView()
        {
            InitializeComponent();
        }
    }
}
