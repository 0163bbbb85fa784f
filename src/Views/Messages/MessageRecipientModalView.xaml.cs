/*
 * Modal page whose XAML is parsed at runtime; as a transient dependency every resolve builds a new
 * one.
 */
using Abp.Dependency;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.Messages
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class MessageRecipientModalView : ContentPage, IXamarinView, ITransientDependency
    {
        public MessageRecipientModalView()
        {
            InitializeComponent();
        }
    }
}
