/*
 * Adds a ForEach helper to ObservableCollection.
 */
using System;
using System.Collections.ObjectModel;

namespace Ralvavik.Belnetix.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Runs the action on each item in order; if the action adds or removes items, the
        /// enumeration throws InvalidOperationException.
        /// </summary>
        public static void ForEach<T>(this ObservableCollection<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }
    }
}
