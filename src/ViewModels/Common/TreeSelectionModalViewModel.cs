/*
 * Shows a tree of selectable items in a modal and sends the chosen ids back as a message.
 * InitializeAsync takes a root DTO as navigation data and loads its items. It then marks, level by
 * level, each all-items entry as selected when all of its siblings are selected. Saving walks the
 * same tree, skips all-items entries, reads each selected item's Value as a long, closes the modal
 * and sends the ids with the subscriber type as "SelectionChanged". Closing sends nothing.
 */
namespace Ralvavik.Belnetix.ViewModels.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Ralvavik.Belnetix.Commands;
    using Ralvavik.Belnetix.Models.Common;
    using Ralvavik.Belnetix.ViewModels.Base;
    using Xamarin.Forms;


    public class TreeSelectionModalViewModel : XamarinViewModel
    {
        private ICommand _closeCommand;
        private ICommand _saveCommand;
        private bool _itemsUnderRootIsMultiSelect;
        private Type _subscriber;
        private MvvmHelpers.ObservableRangeCollection<SelectionModalItemModelDto> _items =
            new MvvmHelpers.ObservableRangeCollection<SelectionModalItemModelDto>();

        /// <summary>
        /// Both commands are created on first access and then reused.
        /// </summary>
        public ICommand CloseCommand => _closeCommand ??
        (_closeCommand = new AsyncCommandWithErrorTracking(CloseModalAsync));

        public ICommand SaveCommand => _saveCommand ??
        (_saveCommand = new AsyncCommandWithErrorTracking(SaveOptions));

        public MvvmHelpers.ObservableRangeCollection<SelectionModalItemModelDto> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }
        public bool ItemsUnderRootIsMultiSelect
        {
            get => _itemsUnderRootIsMultiSelect;
            set => SetProperty(ref _itemsUnderRootIsMultiSelect, value);
        }
        public Type Subscriber
        {
            get => _subscriber;
            set => SetProperty(ref _subscriber, value);
        }        

        public override Task InitializeAsync(object navigationData)
        {
            // navigationData must be a SelectionModalRootModelDto. Another type makes the cast
            // throw InvalidCastException, and null fails with NullReferenceException when the next
            // line reads it.
            var selectionModalRootDto = (SelectionModalRootModelDto)navigationData;
            ItemsUnderRootIsMultiSelect = selectionModalRootDto.IsMultiSelect;
            Subscriber = selectionModalRootDto.SubscriberViewModel;

            Items.AddRange(selectionModalRootDto.Items);
            SetAllItems(Items.ToList());

            return Task.CompletedTask;
        }

        /// <summary>
        /// Recurses depth-first, and a null or empty level ends that branch. A level that holds
        /// only an all-items entry also passes the All check, so that entry ends up selected.
        /// </summary>
        private void SetAllItems(List<SelectionModalItemModelDto> items)
        {
            if(items == null || items.Any() == false)
            {
                return;
            }
            
            // Each value of items has a shadow parameter; ModelIsSelected which takes into account the default setting and any selections made by the user.
            if (items.All(i => i.ModelIsSelected || i.IsAllItems) == true)
            {
                // Every sibling except the all-items entry is selected, so the all-items entry, on
                // a level that has one, is marked too.
                items.FirstOrDefault(i => i.IsAllItems)?.ModelIsSelected = true;
            }

            foreach (var item in items)
            {
                SetAllItems(item.Items);
            }
        }

        private async Task SaveOptions()
        {
            // Collected before closing. Collecting also clears the selection flag on every
            // all-items entry in the tree.
            var selectionIds = CollectSelectionIds(Items.ToList());

            await ModalService.CloseModalAsync();

            MessagingCenter.Instance.Send<TreeSelectionModalViewModel, SelectionModalOutputDto>(this, "SelectionChanged", new SelectionModalOutputDto
            {
                ItemIdsList = selectionIds,
                SubscriberViewModel = Subscriber
            });
        }

        private List<long> CollectSelectionIds(List<SelectionModalItemModelDto> items)
        {
            if(items == null || items.Any() == false)
            {
                return new List<long>();
            }
            
            // Take care of all items selection;
            var allItems = items.FirstOrDefault(i => i.IsAllItems);
            if(allItems != null)
            {
                allItems.ModelIsSelected = false;
            }

            // Example: siblings All, "3" and "7", all selected, give [3, 7], since All was just
            // cleared. Ids from lower levels are appended after, in sibling order. A non-numeric
            // Value makes long.Parse throw FormatException.
            var ids = items.Where(i => i.ModelIsSelected).Select(i => long.Parse(i.Value)).ToList();

            foreach (var item in items)
            {
                ids.AddRange(CollectSelectionIds(item.Items));
            }

            return ids;
        }

        /// <summary>
        /// Closes without sending a message, so subscribers get no selection.
        /// </summary>
        private async Task CloseModalAsync() => await ModalService.CloseModalAsync();
    }
}
