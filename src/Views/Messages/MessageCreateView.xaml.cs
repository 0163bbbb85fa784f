using Ralvavik.Belnetix.ViewModels.Messages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralvavik.Belnetix.Controls;

namespace Ralvavik.Belnetix.Views.Messages
{
    /// <summary>
    /// Page de création d'un message.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessageCreateView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public MessageCreateView()
        {
            // Builds the page from compiled XAML; named controls exist only after this returns.
            InitializeComponent();
        }
    }
}
