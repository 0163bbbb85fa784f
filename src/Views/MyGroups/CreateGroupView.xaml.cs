using Ralvavik.Belnetix.Models.MyGroups;
using Ralvavik.Belnetix.ViewModels.MyGroups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.MyGroups
{
    /// <summary>
    /// Vue de création d'un nouveau groupe.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateGroupView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public CreateGroupView()
        {
            // Loads the XAML-declared controls; named fields are null before this.
            InitializeComponent();
        }

        /// <summary>
        /// The school year is one choice, as the view model's Single expects: checking one, by hand
        /// or through the group type, unchecks the others; tapping a row checks it.
        /// </summary>
        private void OnSchoolyearCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value)
            {
                Choose((SchoolYearModel)((CheckBox)sender).BindingContext);
            }
        }

        private void OnSchoolyearTapped(object sender, ItemTappedEventArgs e)
        {
            Choose((SchoolYearModel)e.Item);
        }

        private void Choose(SchoolYearModel schoolyear)
        {
            var model = (CreateGroupViewModel)BindingContext;
            foreach (var other in model.Schoolyears)
            {
                other.IsSelected = other == schoolyear;
            }

            model.CheckedChangedCommand.Execute(null);
        }
    }
}
