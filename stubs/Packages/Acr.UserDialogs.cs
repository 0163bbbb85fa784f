// Stand-in for the Acr.UserDialogs package: dialogs are printed and answered on the text screen (StandIn.Screen).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using StandIn;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Black,
        Clear,
        Gradient,
        None
    }

    public class ActionSheetOption
    {
        /// <summary>
        /// This stub drops the itemIcon argument, while Acr.UserDialogs keeps the icon on the
        /// option.
        /// </summary>
        public ActionSheetOption(string text, Action action = null, string itemIcon = null)
        {
            Text = text;
            Action = action;
        }

        public string Text { get; set; }

        public Action Action { get; set; }
    }

    public class ActionSheetConfig
    {
        public string Title { get; set; }

        public IList<ActionSheetOption> Options { get; set; } = new List<ActionSheetOption>();

        public ActionSheetOption Cancel { get; set; }

        public ActionSheetConfig SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public ActionSheetConfig Add(string text, Action action = null, string icon = null)
        {
            Options.Add(new ActionSheetOption(text, action, icon));
            return this;
        }

        public ActionSheetConfig SetCancel(string text = null, Action action = null, string icon = null)
        {
            Cancel = new ActionSheetOption(text ?? "Cancel", action, icon);
            return this;
        }
    }

    public interface IProgressDialog : IDisposable
    {
        int PercentComplete { get; set; }
    }

    /// <summary>
    /// Prints alerts, toasts, loading and progress; reads the answer to a confirm or an action
    /// sheet as the next line typed at the screen.
    /// </summary>
    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            Screen.Print(title == null ? $"[alert] {message}" : $"[alert] {title}: {message}");
            return new Closer();
        }

        /// <summary>
        /// Completes at once and ignores the token, whereas in Acr.UserDialogs the task completes
        /// only when the user dismisses the alert.
        /// </summary>
        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            Alert(message, title, okText);
            return Task.CompletedTask;
        }

        /// <summary>
        /// True when the answer is y, yes, ok or the ok text.
        /// </summary>
        public async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            okText ??= "Ok";
            var question = title == null ? message : $"{title}: {message}";
            var answer = ((await Screen.Ask($"[confirm] {question} ({okText}/{cancelText ?? "Cancel"})")) ?? "").Trim();
            return new[] { "y", "yes", "ok", okText }.Any(a => string.Equals(a, answer, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// dismissTimer is ignored here; in Acr.UserDialogs it sets how long the toast stays up.
        /// </summary>
        public IDisposable Toast(string title, TimeSpan? dismissTimer = null)
        {
            Screen.Print($"[toast] {title}");
            return new Closer();
        }

        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            Screen.Loading = true;
            Screen.Print($"[loading] {title}");
        }

        public void HideLoading()
        {
            Screen.Loading = false;
        }

        /// <summary>
        /// The stub ignores onCancel, cancelText, show and maskType, while Acr.UserDialogs uses
        /// them for a cancel button, initial visibility and the mask.
        /// </summary>
        public IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            return new ProgressDialog(title);
        }

        /// <summary>
        /// Returns at once; the chosen option's action runs when the answer arrives.
        /// </summary>
        public IDisposable ActionSheet(ActionSheetConfig config)
        {
            _ = RunSheetAsync(config);
            return new Closer();
        }

        /// <summary>
        /// Returns the chosen button's text, or the cancel text for a blank or unknown answer.
        /// </summary>
        public async Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            var texts = buttons.ToList();
            if (destructive != null)
            {
                texts.Add(destructive);
            }

            var chosen = await ChooseAsync(title, texts, cancel);
            return chosen < 0 ? cancel : texts[chosen];
        }

        private async Task RunSheetAsync(ActionSheetConfig config)
        {
            var chosen = await ChooseAsync(config.Title, config.Options.Select(o => o.Text).ToList(), config.Cancel?.Text);
            var option = chosen < 0 ? config.Cancel : config.Options[chosen];
            option?.Action?.Invoke();
        }

        /// <summary>
        /// Prints the numbered buttons and returns the index of the one named by number or text,
        /// -1 for cancel.
        /// </summary>
        private static async Task<int> ChooseAsync(string title, IList<string> texts, string cancel)
        {
            var lines = texts.Select((t, i) => $"  {i + 1}. {t}").ToList();
            if (cancel != null)
            {
                lines.Add($"  (blank) {cancel}");
            }

            var answer = ((await Screen.Ask($"[choose] {title}\n{string.Join("\n", lines)}")) ?? "").Trim();
            if (int.TryParse(answer, out var number) && number >= 1 && number <= texts.Count)
            {
                return number - 1;
            }

            return texts.ToList().FindIndex(t => string.Equals(t, answer, StringComparison.OrdinalIgnoreCase));
        }

        private class Closer : IDisposable
        {
            /// <summary>
            /// Disposing does nothing in this stub; in Acr.UserDialogs disposing the returned
            /// object closes the dialog or toast.
            /// </summary>
            public void Dispose()
            {
            }
        }

        private class ProgressDialog : IProgressDialog
        {
            private readonly string _title;
            private int _percentComplete;

            public ProgressDialog(string title)
            {
                _title = title;
            }

            public int PercentComplete
            {
                get => _percentComplete;
                set
                {
                    _percentComplete = value;
                    Screen.Print($"[progress] {_title} {value}%");
                }
            }

            public void Dispose()
            {
            }
        }
    }
}
