/*
 * Holds a generic item paired with a selection flag, and the input for a selection modal: its
 * items, whether several may be picked, and a subscriber type.
 */
using System;
using System.Collections.Generic;

namespace Ralvavik.Belnetix.Models.Common
{
    public class SelectableItem<T>
    {
        public bool IsSelected { get; set; }
        public T Item { get; set; }

        /// <summary>
        /// This parameterless constructor lets object initializers and mappers create items.
        /// </summary>
        public SelectableItem(){}

        public SelectableItem(bool isSelected, T item)
        {
            IsSelected = isSelected;
            Item = item;
        }
    }

    public class SelectionModalInputDto
    {
        public List<SelectionModalModel> ItemsList { get; set; }
        public bool IsMultiSelect { get; set; }
        public Type SubscriberViewModel { get; set; }
    }
}
