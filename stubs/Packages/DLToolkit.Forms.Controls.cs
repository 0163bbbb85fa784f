// Stand-in for the DLToolkit.Forms.Controls.FlowListView package: a ListView showing one item per row from the flow properties.
using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    public class FlowListView : ListView
    {
        /// <summary>
        /// Items go one per row into ItemsSource, whereas the package groups FlowItemsSource into
        /// rows of FlowColumnCount items, each built from FlowColumnTemplate.
        /// </summary>
        public static readonly BindableProperty FlowItemsSourceProperty = BindableProperty.Create(nameof(FlowItemsSource), typeof(IList), typeof(FlowListView),
            propertyChanged: (b, o, n) => ((FlowListView)b).ItemsSource = (IList)n);

        public static readonly BindableProperty FlowColumnCountProperty = BindableProperty.Create(nameof(FlowColumnCount), typeof(int), typeof(FlowListView), 1);

        public static readonly BindableProperty FlowColumnTemplateProperty = BindableProperty.Create(nameof(FlowColumnTemplate), typeof(DataTemplate), typeof(FlowListView),
            propertyChanged: (b, o, n) => ((FlowListView)b).ItemTemplate = n == null ? null : new DataTemplate(() => new ViewCell { View = (View)((DataTemplate)n).CreateContent() }));

        public static readonly BindableProperty FlowItemTappedCommandProperty = BindableProperty.Create(nameof(FlowItemTappedCommand), typeof(ICommand), typeof(FlowListView));

        public FlowListView()
        {
            ItemTapped += (s, e) =>
            {
                if (FlowItemTappedCommand?.CanExecute(e.Item) == true)
                {
                    FlowItemTappedCommand.Execute(e.Item);
                }
            };
        }

        public static void Init()
        {
        }

        public IList FlowItemsSource
        {
            get => (IList)GetValue(FlowItemsSourceProperty);
            set => SetValue(FlowItemsSourceProperty, value);
        }

        /// <summary>
        /// Kept for the markup; rows hold one item each here.
        /// </summary>
        public int FlowColumnCount
        {
            get => (int)GetValue(FlowColumnCountProperty);
            set => SetValue(FlowColumnCountProperty, value);
        }

        public DataTemplate FlowColumnTemplate
        {
            get => (DataTemplate)GetValue(FlowColumnTemplateProperty);
            set => SetValue(FlowColumnTemplateProperty, value);
        }

        public ICommand FlowItemTappedCommand
        {
            get => (ICommand)GetValue(FlowItemTappedCommandProperty);
            set => SetValue(FlowItemTappedCommandProperty, value);
        }
    }
}
