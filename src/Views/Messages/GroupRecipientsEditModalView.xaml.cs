using Ralvavik.Belnetix.ViewModels.Messages;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.Messages
{
    /// <summary>
    /// Modal des destinataires de l'utilisateur.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupRecipientsEditModalView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public GroupRecipientsEditModalView()
        {
            // Creates the modal's controls from XAML; named fields are null until then.
            InitializeComponent();
        }
    }
}
