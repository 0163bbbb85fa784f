using Xamarin.Forms.Xaml;
using Ralvavik.Belnetix.ViewModels.Timeline;

namespace Ralvavik.Belnetix.Views.Timeline
{
    /// <summary>
    /// Vue de création de post.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PostCreateView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public PostCreateView()
        {
            // Creates the XAML-declared controls; later code may rely on their named fields.
            InitializeComponent();
        }
    }
}
