/*
 * Empty view model that adds no members to XamarinViewModel.
 */
using Ralvavik.Belnetix.ViewModels.Base;

namespace Ralvavik.Belnetix.ViewModels
{
    public class _SampleViewModel : XamarinViewModel
    {
    }
}
