/*
 * Xamarin.Forms page whose markup is compiled at build time; the code-behind only constructs it.
 */
using Ralvavik.Belnetix.ViewModels.Timeline;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.Timeline
{
    /// <summary>
    /// Vue d'un post.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PostDetailsView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public PostDetailsView()
        {
            // Creates the elements declared in the XAML markup.
            InitializeComponent();
        }
    }
}
