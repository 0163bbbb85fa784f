// Stand-in for the Xamarin.CommunityToolkit package (ObjectModel, Extensions, UI.Views, Behaviors): the few members the app uses, kept simple.
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using StandIn;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Behaviors")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]

namespace Xamarin.CommunityToolkit.ObjectModel
{
    /// <summary>
    /// No members are added: the toolkit's AddRange, RemoveRange and ReplaceRange, which change
    /// many items under one notification, are absent.
    /// </summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
    }

    /// <summary>
    /// Runs the function; an exception goes to onException, else to the caller's context.
    /// </summary>
    public class AsyncCommand : ICommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<object, bool> _canExecute;
        private readonly Action<Exception> _onException;

        public AsyncCommand(Func<Task> execute, Func<object, bool> canExecute = null, Action<Exception> onException = null)
        {
            _execute = execute;
            _canExecute = canExecute;
            _onException = onException;
        }

        /// <summary>
        /// Handlers are dropped; the toolkit raises this event from RaiseCanExecuteChanged.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

        public async void Execute(object parameter)
        {
            try
            {
                await _execute();
            }
            catch (Exception ex) when (_onException != null)
            {
                _onException(ex);
            }
        }
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class VisualElementExtension
    {
        /// <summary>
        /// durationMilliseconds is ignored and the task completes at once; the toolkit's toast
        /// stays up for that time.
        /// </summary>
        public static Task DisplayToastAsync(this VisualElement element, string message, int durationMilliseconds = 3000)
        {
            Screen.Print($"[toast] {message}");
            return Task.CompletedTask;
        }
    }
}

namespace Xamarin.CommunityToolkit.UI.Views
{
    public enum MediaElementState
    {
        Closed,
        Opening,
        Buffering,
        Playing,
        Paused,
        Stopped
    }

    /// <summary>
    /// A video view: setting Source prints it and, with AutoPlay, moves to Playing.
    /// </summary>
    public class MediaElement : View
    {
        /// <summary>
        /// Source is a string here; in the toolkit it is a MediaSource.
        /// </summary>
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(MediaElement),
            propertyChanged: (b, o, n) => ((MediaElement)b).Open((string)n));

        public static readonly BindableProperty CurrentStateProperty = BindableProperty.Create(nameof(CurrentState), typeof(MediaElementState), typeof(MediaElement),
            MediaElementState.Closed, BindingMode.TwoWay);

        public static readonly BindableProperty AutoPlayProperty = BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(MediaElement), true);

        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public MediaElementState CurrentState
        {
            get => (MediaElementState)GetValue(CurrentStateProperty);
            set => SetValue(CurrentStateProperty, value);
        }

        public bool AutoPlay
        {
            get => (bool)GetValue(AutoPlayProperty);
            set => SetValue(AutoPlayProperty, value);
        }

        private void Open(string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                CurrentState = MediaElementState.Closed;
                return;
            }

            Screen.Print($"[video] {source}");
            // Opening passes at once, with no buffering or playback; the toolkit's player reports
            // states as the media loads and plays.
            CurrentState = MediaElementState.Opening;
            CurrentState = AutoPlay ? MediaElementState.Playing : MediaElementState.Stopped;
        }
    }
}

namespace Xamarin.CommunityToolkit.Behaviors
{
    /// <summary>
    /// Runs the command when the named event of the element it is attached to is raised.
    /// </summary>
    /// <summary>
    /// A behavior whose bindings follow the binding context of the element it is attached to.
    /// </summary>
    public abstract class ElementBehavior<TElement> : Behavior<TElement> where TElement : VisualElement
    {
        private TElement _element;

        protected override void OnAttachedTo(TElement bindable)
        {
            base.OnAttachedTo(bindable);
            _element = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnElementBindingContextChanged;
        }

        protected override void OnDetachingFrom(TElement bindable)
        {
            bindable.BindingContextChanged -= OnElementBindingContextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnElementBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = _element.BindingContext;
        }
    }

    public class EventToCommandBehavior : ElementBehavior<VisualElement>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

        private System.Reflection.EventInfo _event;
        private Delegate _handler;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            // An unknown EventName leaves _event null and the next line throws
            // NullReferenceException, where the toolkit throws ArgumentException; EventName is
            // read only on attach.
            _event = bindable.GetType().GetEvent(EventName);
            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this, GetType().GetMethod(nameof(OnEvent), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance));
            _event.AddEventHandler(bindable, _handler);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            _event.RemoveEventHandler(bindable, _handler);
            base.OnDetachingFrom(bindable);
        }

        private void OnEvent(object sender, EventArgs eventArgs)
        {
            var parameter = CommandParameter ?? (IsSet(CommandParameterProperty) ? null : eventArgs);
            if (Command?.CanExecute(parameter) ?? false)
            {
                Command.Execute(parameter);
            }
        }
    }
}

namespace Xamarin.CommunityToolkit.Behaviors
{
    /// <summary>
    /// Tells through IsValid whether the entry's text is an email address.
    /// </summary>
    public class EmailValidationBehavior : ElementBehavior<InputView>
    {
        public static readonly BindableProperty IsValidProperty = BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(EmailValidationBehavior), false, BindingMode.OneWayToSource);

        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            set => SetValue(IsValidProperty, value);
        }

        protected override void OnAttachedTo(InputView bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(InputView bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            IsValid = System.Text.RegularExpressions.Regex.IsMatch(e.NewTextValue ?? "", @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
