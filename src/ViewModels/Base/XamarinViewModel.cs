/*
 * Gives view models a busy flag and services that are looked up on demand. Subclasses override
 * InitializeAsync, PageAdded and PageRemoved, which otherwise do nothing, and wrap long work in
 * SetBusyAsync.
 */
using System;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.ObjectMapping;
using Acr.UserDialogs;
using Ralvavik.Belnetix.Core.Dependency;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Services.Modal;
using Ralvavik.Belnetix.Services.Navigation;

namespace Ralvavik.Belnetix.ViewModels.Base
{
    /// <summary>
    /// Base of every view model: busy state, navigation and the hooks the page service calls.
    /// </summary>
    public abstract class XamarinViewModel : ExtendedBindableObject, ITransientDependency
    {
        private bool _isBusy;

        /// <summary>
        /// Resolved from the container on every read and never cached in the view model.
        /// </summary>
        public INavigationService NavigationService => DependencyResolver.Resolve<INavigationService>();

        public IModalService ModalService => DependencyResolver.Resolve<IModalService>();

        public IObjectMapper ObjectMapper => DependencyResolver.Resolve<IObjectMapper>();

        public bool IsBusy
        {
            get => _isBusy;
            // IsNotBusy has no field of its own, so its change is raised by hand in the callback
            // SetProperty runs for IsBusy.
            set => SetProperty(ref _isBusy, value, () => RaisePropertyChanged(() => IsNotBusy));
        }

        public bool IsNotBusy => !IsBusy;

        public virtual Task InitializeAsync(object navigationData)
        {
            return Task.CompletedTask;
        }

        public virtual void PageAdded()
        {
        }

        public virtual void PageRemoved()
        {
        }

        /// <summary>
        /// Shows the loading indicator while the function runs; the final action runs once it is
        /// done.
        /// </summary>
        public async Task SetBusyAsync(Func<Task> func, string loadingMessage = null, Action finallyAction = null)
        {
            UserDialogs.Instance.ShowLoading(loadingMessage ?? L.Localize("LoadWithThreeDot"));
            IsBusy = true;
            try
            {
                await func();
            }
            finally
            {
                // The finally block clears the busy state and hides the indicator even when func
                // throws. The exception still reaches the caller, after finallyAction has run.
                IsBusy = false;
                UserDialogs.Instance.HideLoading();
                finallyAction?.Invoke();
            }
        }
    }
}
