/*
 * XAML page parsed at runtime; registered as transient, so every resolve returns a new page.
 */
using Abp.Dependency;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.Links
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class LinksView : ContentPage, IXamarinView, ITransientDependency
    {
        public LinksView()
        {
            InitializeComponent();
        }
    }
}
