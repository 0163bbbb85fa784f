using Abp.Dependency;
using Ralvavik.Belnetix.Helpers;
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

        /// <summary>
        /// Each setting is one choice: checking an option unchecks the other options of that setting.
        /// </summary>
        private void OnOptionCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            SingleChoiceHelper.Choose(sender, e, new[] { AllowCreateGroup, AllowCreateGroupWithAssessment, RejectCreateGroup }, new[] { AllowDirectAccessWithDomain, AllowAccessWithAssessment, RejectDirectAccess });
        }
    }
}
