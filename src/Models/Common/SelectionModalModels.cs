using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Abp.Application.Services.Dto;

namespace Ralvavik.Belnetix.Models.Common
{
    /// <summary>
    /// One choice in the selection modal; Value holds the chosen item's id as text.
    /// </summary>
    public class SelectionModalModel : ComboboxItemDto, INotifyPropertyChanged
    {
        /// <summary>
        /// The entry that stands for all items.
        /// </summary>
        public bool IsAllItems { get; set; }

        /// <summary>
        /// IsSelected with change notification, for the modal's check marks.
        /// </summary>
        public bool ModelIsSelected
        {
            get => IsSelected;
            set
            {
                IsSelected = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Sent by the selection modals under "SelectionChanged"; only the view model whose type is
    /// SubscriberViewModel applies it.
    /// </summary>
    public class SelectionModalOutputDto
    {
        public List<long> ItemIdsList { get; set; }

        public Type SubscriberViewModel { get; set; }
    }

    /// <summary>
    /// What the tree selection modal opens with.
    /// </summary>
    public class SelectionModalRootModelDto
    {
        public List<SelectionModalItemModelDto> Items { get; set; }

        public bool IsMultiSelect { get; set; }

        public Type SubscriberViewModel { get; set; }
    }

    /// <summary>
    /// A node of the tree selection modal: a heading (not selectable) with its items, or an item.
    /// </summary>
    public class SelectionModalItemModelDto : ComboboxItemDto, INotifyPropertyChanged
    {
        public bool IsSelectable { get; set; }

        public bool IsMultiSelect { get; set; }

        public bool IsAllItems { get; set; }

        public List<SelectionModalItemModelDto> Items { get; set; }

        public SelectionModalItemModelDto Parent { get; set; }

        public bool ModelIsSelected
        {
            get => IsSelected;
            set
            {
                IsSelected = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
