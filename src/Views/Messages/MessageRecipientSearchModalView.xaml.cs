/*
 * Modal page with XAML loaded at runtime, since compilation is skipped; each container resolve
 * creates a fresh instance.
 */
using Abp.Dependency;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.Messages
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class MessageRecipientSearchModalView : ContentPage, IXamarinView, ITransientDependency
    {
        public MessageRecipientSearchModalView()
        {
            InitializeComponent();
        }
    }
}
