/*
 * Code-behind of a Xamarin.Forms page with build-time compiled XAML; it only constructs the page.
 */
using DLToolkit.Forms.Controls;
using Ralvavik.Belnetix.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralvavik.Belnetix.ViewModels.Timeline;

namespace Ralvavik.Belnetix.Views.Timeline
{
    /// <summary>
    /// Page du timeline.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimelineView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public TimelineView()
        {
            // Must run first, so fields for XAML-named elements exist before any use.
            InitializeComponent();
        }
    }
}
