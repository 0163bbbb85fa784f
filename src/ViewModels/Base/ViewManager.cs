/*
 * Provides an attached AutoWireViewModel property; setting it on a view makes the handler find a
 * view model by naming convention and assign it as the view's BindingContext, either resolved from
 * the dependency container or created directly when no container is available yet.
 */
using System;
using System.Reflection;
using Ralvavik.Belnetix.Core;
using Ralvavik.Belnetix.Core.Dependency;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.ViewModels.Base
{
    public static class ViewManager
    {
        /// <summary>
        /// Registered with ApplicationBootstrapper as owner type and false as default; the handler
        /// ignores the new value, so any change of the property runs the wiring.
        /// </summary>
        public static readonly BindableProperty AutoWireViewModelProperty =
            BindableProperty.CreateAttached("AutoWireViewModel", typeof(bool), typeof(ApplicationBootstrapper), default(bool), propertyChanged: OnAutoWireViewModelChanged);

        public static bool GetAutoWireViewModel(BindableObject bindable)
        {
            return (bool)bindable.GetValue(AutoWireViewModelProperty);
        }

        public static void SetAutoWireViewModel(BindableObject bindable, bool value)
        {
            bindable.SetValue(AutoWireViewModelProperty, value);
        }

        private static void OnAutoWireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as Element;
            // Only Elements carry a BindingContext; other bindables are left untouched.
            if (view == null)
            {
                return;
            }
            
            var viewType = view.GetType();
            var viewName = viewType.FullName;
            if (viewName == null)
            {
                return;
            }

            // Example: "Ralvavik.Belnetix.Views.Calendar.CalendarListView" becomes
            // "Ralvavik.Belnetix.ViewModels.Calendar.CalendarListViewModel, <view assembly name>",
            // so the view model must live in the view's assembly; every ".Views." segment is
            // replaced.
            viewName = viewName.Replace(".Views.", ".ViewModels.");
            var viewAssemblyName = viewType.GetTypeInfo().Assembly.FullName;
            var viewModelName = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}Model, {1}", viewName, viewAssemblyName);

            // This Type.GetType overload returns null rather than throwing when the name is not
            // found, so a view without a matching view model keeps its current BindingContext.
            var viewModelType = Type.GetType(viewModelName);
            if (viewModelType == null)
            {
                return;
            }

            if (ApplicationBootstrapper.AbpBootstrapper?.IocManager == null)
            {
                // Without a container the view model needs a parameterless constructor; the true
                // argument allows it to be non-public.
                view.BindingContext = Activator.CreateInstance(viewModelType, true);
                return;
            }
            
            // With a container present, constructor dependencies such as app services are
            // injected.
            var viewModel = DependencyResolver.Resolve(viewModelType);
            view.BindingContext = viewModel;
        }
    }
}
