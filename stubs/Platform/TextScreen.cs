// Stand-in for the phone's renderer: prints the page on top as lines of text and takes typed
// commands (tap, type, pick, menu, back, link, open, show, quit). Dialogs of the UserDialogs
// stand-in read their answer as the next typed line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ralvavik.Belnetix.Core.Dependency;
using Ralvavik.Belnetix.Services.Modal;
using Ralvavik.Belnetix.Services.Navigation;
using Ralvavik.Belnetix.Services.Pages;
using Ralvavik.Belnetix.Views;
using Xamarin.Forms;

namespace StandIn.Platform
{
    public class TextScreen
    {
        private readonly TextReader _input;
        private readonly TextWriter _screen;
        private TextWriter _output;
        private readonly List<(Element Element, string Text)> _tappable = new List<(Element, string)>();
        private readonly List<(object List, object Item, View Row, Cell Cell)> _rows = new List<(object, object, View, Cell)>();
        private TaskCompletionSource<string> _answer;

        public TextScreen(TextReader input, TextWriter output)
        {
            _input = input;
            _screen = _output = output;
            Screen.Print = line => _screen.WriteLine(line);
            Screen.Ask = prompt =>
            {
                _screen.WriteLine(prompt);
                _answer = new TaskCompletionSource<string>();
                return _answer.Task;
            };
        }

        /// <summary>Reads lines until "quit" or the end of the input; the page is printed after each.</summary>
        public async Task RunAsync()
        {
            while (true)
            {
                // Pages that come on screen are told so, and what they start is waited for.
                do
                {
                    await WaitForQuietAsync();
                }
                while (Present());

                if (_answer == null)
                {
                    Show();
                }

                var line = await Task.Run(() => _input.ReadLine());
                if (line == null || line.Trim() == "quit")
                {
                    return;
                }

                _screen.WriteLine("> " + line);
                if (_answer != null)
                {
                    var answer = _answer;
                    _answer = null;
                    answer.SetResult(line);
                    continue;
                }

                try
                {
                    await HandleAsync(line.Trim());
                }
                catch (Exception exception)
                {
                    _screen.WriteLine("[error] " + exception.Message);
                }
            }
        }

        /// <summary>Waits until the app has had nothing to do for a moment, or asks a question.</summary>
        private Task WaitForQuietAsync()
        {
            var loop = MainLoop.Current;
            return Task.Run(async () =>
            {
                do
                {
                    await Task.Delay(100);
                }
                while (_answer == null && (Application.Current?.MainPage == null || (loop != null && !IsQuiet(loop, TimeSpan.FromMilliseconds(400)))));
            });
        }

        /// <summary>True when the loop has had no work for the spell and no loading is shown.</summary>
        public static bool IsQuiet(MainLoop loop, TimeSpan spell)
        {
            return loop.Pending == 0 && DateTime.UtcNow - loop.LastWork >= spell && !Screen.Loading;
        }

        private async Task HandleAsync(string line)
        {
            var verb = line.Split(' ')[0];
            var rest = line.Substring(verb.Length).Trim();
            switch (verb)
            {
                case "show":
                    break;
                case "tap":
                    Tap(rest);
                    break;
                case "type":
                    Type(rest);
                    break;
                case "pick":
                    Pick(int.Parse(rest));
                    break;
                case "menu":
                    var master = FindMasterDetail();
                    if (master != null)
                    {
                        master.IsPresented = true;
                    }

                    break;
                case "back":
                    await BackAsync();
                    break;
                case "link":
                    Application.Current.SendOnAppLinkRequestReceived(new Uri(rest));
                    break;
                case "open":
                    await OpenAsync(rest);
                    break;
                default:
                    _screen.WriteLine("Commands: tap [#row] <text>, type [#row] <placeholder or name> <text>, pick <row>, menu, back, link <url>, open <view> [parameter], show, quit");
                    break;
            }
        }

        private static List<Page> _shown = new List<Page>();

        /// <summary>
        /// The page the user sees: the top modal, else the main page's current page. As the
        /// renderer would, it tells the pages on screen that they appear, and those that left the
        /// screen that they disappear.
        /// </summary>
        public static Page TopPage()
        {
            Present();
            var main = Application.Current.MainPage;
            return Current(main?.Navigation.ModalStack.LastOrDefault() ?? main);
        }

        /// <summary>Tells the pages on screen that they appear; true when one newly did.</summary>
        private static bool Present()
        {
            var main = Application.Current.MainPage;
            var root = main?.Navigation.ModalStack.LastOrDefault() ?? main;
            var onScreen = new List<Page>();
            for (var page = root; page != null;)
            {
                onScreen.Add(page);
                if (page is MasterDetailPage masterDetail && masterDetail.IsPresented)
                {
                    onScreen.Add(masterDetail.Master);
                }

                page = page is NavigationPage navigation ? navigation.CurrentPage : (page as MasterDetailPage)?.Detail;
            }

            foreach (var page in _shown.Except(onScreen))
            {
                page.SendDisappearing();
            }

            foreach (var page in onScreen)
            {
                page.SendAppearing();
            }

            var changed = onScreen.Except(_shown).Any();
            _shown = onScreen;
            return changed;
        }

        private static Page Current(Page page)
        {
            switch (page)
            {
                case NavigationPage navigationPage:
                    return Current(navigationPage.CurrentPage);
                case MasterDetailPage masterDetailPage:
                    return masterDetailPage.IsPresented ? Current(masterDetailPage.Master) : Current(masterDetailPage.Detail);
                default:
                    return page;
            }
        }

        private static MasterDetailPage FindMasterDetail()
        {
            var page = Application.Current.MainPage;
            while (page is NavigationPage navigationPage)
            {
                page = navigationPage.CurrentPage;
            }

            return page as MasterDetailPage;
        }

        public void Show()
        {
            Render(_screen);
        }

        /// <summary>Prints the page to the writer and notes what can be tapped and picked.</summary>
        private void Render(TextWriter writer)
        {
            _output = writer;
            _tappable.Clear();
            _rows.Clear();
            var page = TopPage();
            if (page == null)
            {
                return;
            }

            _output.WriteLine("==== " + (page.Title ?? page.GetType().Name) + " (" + page.GetType().Name + ")");
            foreach (var item in page.ToolbarItems)
            {
                _output.WriteLine("[toolbar " + item.Text + "]");
                _tappable.Add((item, item.Text));
            }

            if (page is ContentPage contentPage)
            {
                Print(contentPage.Content, "");
            }

            _output.WriteLine("====");
        }

        private void Print(View view, string indent)
        {
            if (view == null || !view.IsVisible)
            {
                return;
            }

            var text = Describe(view);
            if (text != null)
            {
                _output.WriteLine(indent + text);
            }

            if (view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                _tappable.Add((view, FirstText(view)));
            }

            switch (view)
            {
                case ListView listView:
                    PrintRows(listView, listView.ItemsSource, listView.ItemTemplate, listView.IsGroupingEnabled, indent);
                    return;
                case ItemsView itemsView:
                    PrintRows(itemsView, itemsView.ItemsSource, itemsView.ItemTemplate, (itemsView as GroupableItemsView)?.IsGrouped ?? false, indent);
                    return;
            }

            // The items of a bindable layout are rows too, numbered as those of a list.
            var items = BindableLayout.GetItemsSource(view) != null;
            foreach (var child in Children(view).ToList())
            {
                if (items && child.IsVisible)
                {
                    _rows.Add((view, child.BindingContext, child, null));
                    _output.WriteLine(indent + "  #" + _rows.Count);
                }

                Print(child, indent + "  ");
            }
        }

        /// <summary>The views a view shows inside it.</summary>
        private static IEnumerable<View> Children(View view)
        {
            switch (view)
            {
                case Layout<View> layout:
                    return layout.Children;
                case ScrollView scrollView:
                    return new[] { scrollView.Content };
                case ContentView contentView:
                    return new[] { contentView.Content };
                default:
                    return Enumerable.Empty<View>();
            }
        }

        private void PrintRows(object list, IEnumerable items, DataTemplate template, bool grouped, string indent)
        {
            if (items == null)
            {
                return;
            }

            foreach (var item in items.Cast<object>().ToList())
            {
                if (grouped && item is IEnumerable group && !(item is string))
                {
                    _output.WriteLine(indent + "-- " + item);
                    foreach (var inner in group)
                    {
                        PrintRow(list, inner, template, indent);
                    }
                }
                else
                {
                    PrintRow(list, item, template, indent);
                }
            }

            // The last row came on screen: a list that loads more as it is scrolled does so now.
            if (list is ListView listView && _output == _screen && _rows.LastOrDefault().Cell is Cell last)
            {
                // Only the last row is told it appears, and only when the page is printed to the
                // screen. A Xamarin.Forms ListView on a phone raises ItemAppearing for each cell
                // as it scrolls into view, so handlers that watch any other row never run in this
                // stub.
                Device.BeginInvokeOnMainThread(() => ((IListViewController)listView).SendCellAppearing(last));
            }
        }

        private void PrintRow(object list, object item, DataTemplate template, string indent)
        {
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(item, list as BindableObject);
            }

            var content = template?.CreateContent();
            var row = content is ViewCell cell ? cell.View : content as View;
            if (content is TextCell textCell)
            {
                textCell.BindingContext = item;
                row = new Label { Text = textCell.Text + (string.IsNullOrEmpty(textCell.Detail) ? "" : " | " + textCell.Detail) };
            }

            if (row != null)
            {
                row.BindingContext = item;
            }

            if (content is Cell rowCell)
            {
                rowCell.BindingContext = item;
            }

            _rows.Add((list, item, row, content as Cell));
            var texts = new List<string>();
            Collect(row, texts);
            _output.WriteLine(indent + "#" + _rows.Count + " " + (row == null ? item?.ToString() : string.Join(" | ", texts)));
        }

        private void Collect(View view, List<string> texts)
        {
            if (view == null || !view.IsVisible)
            {
                return;
            }

            var text = Describe(view);
            if (!string.IsNullOrWhiteSpace(text))
            {
                texts.Add(text);
            }

            if (view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && FirstText(view) != null)
            {
                _tappable.Add((view, FirstText(view)));
            }

            foreach (var child in Children(view))
            {
                Collect(child, texts);
            }
        }

        private string Describe(View view)
        {
            switch (view)
            {
                case Label label when label.TextType == TextType.Html && label.Text != null:
                    // As a phone renders it: the text without its tags.
                    return System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(label.Text, "<[^>]*>", ""));
                case Label label:
                    return string.IsNullOrEmpty(label.Text) ? label.FormattedText?.ToString() : label.Text;
                case Button button:
                    _tappable.Add((button, button.Text));
                    return "[button " + button.Text + (button.IsEnabled ? "" : " (disabled)") + "]";
                case Entry entry:
                    return "[entry " + Name(entry, entry.Placeholder) + ": " + (entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "***" : entry.Text) + "]";
                case Editor editor:
                    return "[editor " + Name(editor, editor.Placeholder) + ": " + editor.Text + "]";
                case SearchBar searchBar:
                    return "[search " + Name(searchBar, searchBar.Placeholder) + ": " + searchBar.Text + "]";
                case Switch toggle:
                    return "[switch " + Name(toggle, null) + ": " + (toggle.IsToggled ? "on" : "off") + "]";
                case CheckBox checkBox:
                    return "[checkbox " + Name(checkBox, null) + ": " + (checkBox.IsChecked ? "on" : "off") + "]";
                case Picker picker:
                    return "[picker " + Name(picker, picker.Title) + ": " + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "") + " of " + string.Join(", ", picker.Items) + "]";
                case DatePicker datePicker:
                    return "[date " + Name(datePicker, null) + ": " + datePicker.Date.ToString("yyyy-MM-dd") + "]";
                case TimePicker timePicker:
                    return "[time " + Name(timePicker, null) + ": " + timePicker.Time + "]";
                case Image image when image.Source != null:
                    return "[image]";
                default:
                    return null;
            }
        }

        /// <summary>
        /// How a field is called: its placeholder or title, else its x:Name, else the text of the
        /// label beside it.
        /// </summary>
        private static string Name(Element element, string placeholder)
        {
            if (!string.IsNullOrEmpty(placeholder))
            {
                return placeholder;
            }

            return element.StyleId ?? (element.Parent as Layout<View>)?.Children.OfType<Label>().FirstOrDefault()?.Text ?? "";
        }

        private string FirstText(View view)
        {
            if (view is Label label)
            {
                return label.Text;
            }

            if (view is Layout<View> layout)
            {
                foreach (var child in layout.Children.OfType<Label>())
                {
                    return child.Text;
                }
            }

            return null;
        }

        private void Tap(string text)
        {
            Render(TextWriter.Null);
            if (!TakeRow(ref text, out var row))
            {
                return;
            }

            var tappable = _tappable.Where(t => row == null || Within(t.Element, row)).ToList();
            var match = tappable.FirstOrDefault(t => string.Equals(t.Text, text, StringComparison.OrdinalIgnoreCase));
            if (match.Element == null)
            {
                match = tappable.FirstOrDefault(t => t.Text != null && t.Text.StartsWith(text, StringComparison.OrdinalIgnoreCase));
            }

            switch (match.Element)
            {
                case Button button when button.IsEnabled:
                    button.SendClicked();
                    break;
                case ToolbarItem item:
                    ((IMenuItemController)item).Activate();
                    break;
                case View view:
                    SendTap(view);
                    break;
                default:
                    _screen.WriteLine("Nothing enabled to tap: " + text);
                    break;
            }
        }

        /// <summary>Runs the view's tap gestures whose commands can run, as a finger on it would.</summary>
        private static void SendTap(View view)
        {
            // Only gestures whose command says CanExecute are run, and the Tapped event of
            // TapGestureRecognizer is never raised here. On a phone, a tap on the view also raises
            // Tapped, so handlers hooked to that event, rather than to a command, do not run in
            // this stub.
            foreach (var gesture in view.GestureRecognizers.OfType<TapGestureRecognizer>())
            {
                if (gesture.Command?.CanExecute(gesture.CommandParameter) ?? false)
                {
                    gesture.Command.Execute(gesture.CommandParameter);
                }
            }
        }

        /// <summary>
        /// Takes "#n" off the start of a command's text: row n as show numbers it, else the whole
        /// page (null). False, and said so, when there is no such row.
        /// </summary>
        private bool TakeRow(ref string text, out View row)
        {
            row = null;
            if (!text.StartsWith("#"))
            {
                return true;
            }

            var mark = text.Split(' ')[0];
            text = text.Substring(mark.Length).Trim();
            if (!int.TryParse(mark.Substring(1), out var number) || number < 1 || number > _rows.Count || _rows[number - 1].Row == null)
            {
                _screen.WriteLine("No row " + mark.Substring(1));
                return false;
            }

            row = _rows[number - 1].Row;
            return true;
        }

        private static bool Within(Element element, Element row)
        {
            for (; element != null; element = element.Parent)
            {
                if (element == row)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sets an entry, editor, search bar, picker, date, time, switch or check box found by its
        /// placeholder, title or x:Name; with "#n" first, the one in row n.
        /// </summary>
        private void Type(string rest)
        {
            Render(TextWriter.Null);
            if (!TakeRow(ref rest, out var row))
            {
                return;
            }

            var all = Descendants(row ?? (Element)TopPage()).ToList();
            View target = null;
            var value = rest;
            foreach (var view in all.Where(v => v.IsVisible && v is InputView or Picker or DatePicker or TimePicker or Switch or CheckBox))
            {
                var name = view is Entry e ? e.Placeholder : view is Editor ed ? ed.Placeholder : view is SearchBar sb ? sb.Placeholder : view is Picker p ? p.Title : null;
                foreach (var key in new[] { name, view.StyleId, Name(view, null) }.Where(k => !string.IsNullOrEmpty(k)))
                {
                    if (rest.StartsWith(key + " ", StringComparison.OrdinalIgnoreCase) || rest.Equals(key, StringComparison.OrdinalIgnoreCase))
                    {
                        target = view;
                        value = rest.Substring(key.Length).Trim();
                        break;
                    }
                }

                if (target != null)
                {
                    break;
                }
            }

            if (target != null)
            {
                // The field gets the focus while it is typed in, as on the phone.
                ((IVisualElementController)target).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            }

            switch (target)
            {
                case Entry entry:
                    entry.Text = value;
                    // Completed is raised after every typed value. On a phone an entry raises it
                    // only when the return key is pressed, so here text can't be set without also
                    // completing it.
                    entry.SendCompleted();
                    break;
                case Editor editor:
                    editor.Text = value;
                    break;
                case SearchBar searchBar:
                    searchBar.Text = value;
                    // The search button counts as pressed after every typed value. On a phone it
                    // is pressed only by a separate key, so SearchCommand here runs on each change
                    // made through "type".
                    searchBar.OnSearchButtonPressed();
                    break;
                case Picker picker:
                    picker.SelectedIndex = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => i.Equals(value, StringComparison.OrdinalIgnoreCase)) ?? value);
                    break;
                case DatePicker datePicker:
                    datePicker.Date = DateTime.Parse(value);
                    break;
                case TimePicker timePicker:
                    timePicker.Time = TimeSpan.Parse(value);
                    break;
                case Switch toggle:
                    toggle.IsToggled = value == "on";
                    break;
                case CheckBox checkBox when checkBox.InputTransparent:
                    // The box takes no touch of its own: on the phone the touch goes to the tap of
                    // the view it lies in, which ticks or unticks it.
                    var under = checkBox.Parent as View;
                    while (under != null && !under.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                    {
                        under = under.Parent as View;
                    }

                    if (under != null && checkBox.IsChecked != (value == "on"))
                    {
                        SendTap(under);
                    }

                    break;
                case CheckBox checkBox:
                    checkBox.IsChecked = value == "on";
                    break;
                default:
                    _screen.WriteLine("No field called: " + rest);
                    break;
            }

            if (target != null)
            {
                ((IVisualElementController)target).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            }
        }

        private static IEnumerable<View> Descendants(Element element)
        {
            foreach (var child in element.LogicalChildren.OfType<Element>())
            {
                if (child is View view)
                {
                    yield return view;
                }

                foreach (var inner in Descendants(child))
                {
                    yield return inner;
                }
            }
        }

        /// <summary>Taps a list row as the user would: selection, the tapped event and a tap gesture on the row.</summary>
        private void Pick(int number)
        {
            Render(TextWriter.Null);
            if (number < 1 || number > _rows.Count)
            {
                _screen.WriteLine("No row " + number);
                return;
            }

            var (list, item, row, _) = _rows[number - 1];
            switch (list)
            {
                case ListView listView:
                    listView.SelectedItem = item;
                    var index = listView.ItemsSource.Cast<object>().ToList().IndexOf(item);
                    listView.NotifyRowTapped(Math.Max(index, 0), null);
                    break;
                case SelectableItemsView selectable:
                    selectable.SelectedItem = item;
                    break;
            }

            foreach (var gesture in row?.GestureRecognizers.OfType<TapGestureRecognizer>() ?? Enumerable.Empty<TapGestureRecognizer>())
            {
                // Here the command runs without CanExecute being asked, and no Tapped event is
                // raised. A TapGestureRecognizer on a phone asks CanExecute first and also raises
                // Tapped.
                gesture.Command?.Execute(gesture.CommandParameter);
            }
        }

        /// <summary>
        /// Stands in for the caller the app lacks for some of its views: opens the named view
        /// through the app's services, with the rest of the line (if any) as its parameter. Views
        /// whose view models close themselves as a modal open as one, the others as the detail page.
        /// </summary>
        private async Task OpenAsync(string rest)
        {
            var name = rest.Split(' ')[0];
            var parameter = rest.Substring(name.Length).Trim();
            var view = typeof(IXamarinView).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(IXamarinView).IsAssignableFrom(t));
            if (view == null)
            {
                _screen.WriteLine("No view called: " + name);
                return;
            }

            // The profile picture view takes the picture's bytes, read here from the file named.
            object navigationParameter = parameter == "" ? null : name == "ProfilePictureView" ? File.ReadAllBytes(parameter) : parameter;
            if (new[] { "ImportView", "OnboardingFirstAdminView", "ProfilePictureView" }.Contains(name))
            {
                var page = await DependencyResolver.Resolve<IPageService>().CreatePage(view, navigationParameter);
                await DependencyResolver.Resolve<IModalService>().ShowModalAsync(page);
            }
            else
            {
                await DependencyResolver.Resolve<INavigationService>().SetDetailPageAsync(view, navigationParameter);
            }
        }

        private async Task BackAsync()
        {
            var main = Application.Current.MainPage;
            var modal = main.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                {
                    await main.Navigation.PopModalAsync();
                }

                return;
            }

            if (!main.SendBackButtonPressed())
            {
                _screen.WriteLine("(nothing to go back to)");
            }
        }
    }
}
