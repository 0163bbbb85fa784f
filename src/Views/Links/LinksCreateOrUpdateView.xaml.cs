/*
 * Page with XAML loaded at runtime, since compilation is skipped; each container resolve creates a
 * separate instance.
 */
using Abp.Dependency;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.Links
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class LinksCreateOrUpdateView : ContentPage, IXamarinView, ITransientDependency
    {
        public LinksCreateOrUpdateView()
        {
            InitializeComponent();
        }
    }
}
