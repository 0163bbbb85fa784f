/*
 * Modal page whose XAML is parsed at runtime; transient registration gives each resolve a new
 * instance.
 */
using Abp.Dependency;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.Common
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class TreeSelectionModalView : ContentPage, IXamarinView, ITransientDependency
    {
        public TreeSelectionModalView()
        {
            InitializeComponent();
        }
    }
}
