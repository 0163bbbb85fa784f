/*
 * Base class for bindable view models that offers two ways to raise property-change notifications:
 * by naming a property in a lambda, or through SetProperty, which compares, stores and notifies in
 * one call.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.ViewModels.Base
{
    public abstract class ExtendedBindableObject : BindableObject
    {
        /// <summary>
        /// The lambda, e.g. () =&gt; Groups, is only inspected for its member name and never
        /// invoked, so renaming the property is checked at compile time.
        /// </summary>
        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var name = GetMemberInfo(property).Name;
            OnPropertyChanged(name);
        }

        public bool SetProperty<T>(ref T backingStore, T value,
            Action onChanged = null,
            [CallerMemberName] string propertyName = "")
        {
            // Uses the type's default equality, so a reference type without an Equals override
            // counts as changed only when a different instance is assigned; equal values raise
            // nothing and return false.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            OnPropertyChanged(propertyName);
            // Runs after the notification and only on an actual change.
            onChanged?.Invoke();
            return true;
        }
        
        private static MemberInfo GetMemberInfo(Expression expression)
        {
            MemberExpression operand;
            LambdaExpression lambdaExpression = (LambdaExpression) expression;
            // A conversion such as boxing wraps the member access in a UnaryExpression, which is
            // unwrapped here; a body that is not a member access makes the cast throw
            // InvalidCastException.
            if (lambdaExpression.Body is UnaryExpression)
            {
                UnaryExpression body = (UnaryExpression) lambdaExpression.Body;
                operand = (MemberExpression) body.Operand;
            }
            else
            {
                operand = (MemberExpression) lambdaExpression.Body;
            }

            return operand.Member;
        }
    }
}
