using Abp.Dependency;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.Admin
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class AdminListView : ContentPage, IXamarinView, ITransientDependency
    {
        public AdminListView()
        {
            InitializeComponent();
        }
    }
}
