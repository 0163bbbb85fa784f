using Abp.Dependency;
using Ralvavik.Belnetix.Helpers;
using Ralvavik.Belnetix.Models.Import;
using Ralvavik.Belnetix.ViewModels.Import;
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

        /// <summary>
        /// One group is imported, as the view model's SingleOrDefault expects: checking one
        /// unchecks the others; tapping a row checks it.
        /// </summary>
        private void OnGroupCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value)
            {
                Choose((ImportGroupModel)((CheckBox)sender).BindingContext);
            }
        }

        private void OnGroupTapped(object sender, ItemTappedEventArgs e)
        {
            Choose((ImportGroupModel)e.Item);
        }

        private void Choose(ImportGroupModel group)
        {
            var model = (ImportViewModel)BindingContext;
            foreach (var other in model.Groups)
            {
                other.IsSelected = other == group;
            }

            model.CheckedChangedCommand.Execute(null);
        }

        /// <summary>
        /// Posts are imported or not: checking one option unchecks the other.
        /// </summary>
        private void OnOptionCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            SingleChoiceHelper.Choose(sender, e, new[] { ImportPostsCheckBox, DoNotImportPostsCheckBox });
        }
    }
}
