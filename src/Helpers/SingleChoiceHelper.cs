using System.Linq;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.Helpers
{
    /// <summary>
    /// Check boxes that stand for the options of one setting: checking one unchecks the others.
    /// </summary>
    public static class SingleChoiceHelper
    {
        public static void Choose(object checkedBox, CheckedChangedEventArgs e, params CheckBox[][] settings)
        {
            if (!e.Value)
            {
                return;
            }

            foreach (var options in settings.Where(options => options.Contains(checkedBox)))
            {
                foreach (var option in options)
                {
                    option.IsChecked = option == checkedBox;
                }
            }
        }
    }
}
