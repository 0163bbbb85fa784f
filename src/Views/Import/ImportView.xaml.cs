using Abp.Dependency;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.Import
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class ImportView : ContentPage, IXamarinView, ITransientDependency
    {
        /// <summary>
        /// Transient page; its XAML is parsed at runtime on every construction.
        /// </summary>
        public ImportView()
        {
            InitializeComponent();
        }
    }
}
