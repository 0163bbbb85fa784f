/*
 * Shows a list of choices in a modal and reports the chosen ids to another view model through
 * MessagingCenter. InitializeAsync copies the selection mode, the subscriber type and the items
 * from a SelectionModalInputDto. In single-select mode the tapped item's value is sent as the only
 * id, and then the modal closes. In multi-select mode a tapped item toggles its checkbox, and an
 * "all items" entry is kept in step with the rest. A null argument, which comes from the top-bar
 * Save, collects the selected values as longs, closes the modal and then sends them. Every message
 * uses the key "SelectionChanged" and carries the Subscriber type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using MvvmHelpers;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Models.Common;
using Ralvavik.Belnetix.ViewModels.Base;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.ViewModels
{
    public class SelectionModalViewModel : XamarinViewModel
    {
        private ICommand _closeCommand;
        private ICommand _saveCommand;

        public ICommand CloseCommand => _closeCommand ?? (_closeCommand = new AsyncCommandWithErrorTracking(CloseModalAsync));
        /// <summary>
        /// The command parameter is the tapped item; when it is invoked without one, multi-select
        /// treats the null as Save.
        /// </summary>
        public ICommand SaveCommand => _saveCommand ?? (_saveCommand = new AsyncCommandWithErrorTracking<SelectionModalModel>(HandleSaveCommand));

        private ObservableRangeCollection<SelectionModalModel> _items = new ObservableRangeCollection<SelectionModalModel>();

        public ObservableRangeCollection<SelectionModalModel> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        private bool _isMultiSelect;
        public bool IsMultiSelect
        {
            get => _isMultiSelect;
            set => SetProperty(ref _isMultiSelect, value);
        }

        private Type _subscriber;
        public Type Subscriber
        {
            get => _subscriber;
            set => SetProperty(ref _subscriber, value);
        }

        public override Task InitializeAsync(object navigationData)
        {
            // This is a direct cast, so navigationData must be a SelectionModalInputDto.
            var data = (SelectionModalInputDto)navigationData;

            IsMultiSelect = data.IsMultiSelect;
            Subscriber = data.SubscriberViewModel;

            // AddRange appends to the existing collection rather than replacing it.
            Items.AddRange(data.ItemsList);

            // If every regular item is already selected, the all-items entry is ticked too; First
            // requires an entry with IsAllItems to exist.
            if (Items.All(i => i.ModelIsSelected || i.IsAllItems))
            {
                Items.First(i => i.IsAllItems).ModelIsSelected = true;
            }

            return Task.CompletedTask;
        }

        private Task HandleSaveCommand(SelectionModalModel item)
        {
            if (IsMultiSelect)
            {
                return SaveMultiSelect(item);
            }

            return SaveSingleSelect(item);
        }

        private Task SaveSingleSelect(SelectionModalModel model)
        {
            // long.Parse requires a numeric Value; the list always holds exactly this one id.
            var list = new List<long>() { long.Parse(model.Value) };

            MessagingCenter.Instance
                            .Send(this, "SelectionChanged", new SelectionModalOutputDto()
                            {
                                ItemIdsList = list,
                                SubscriberViewModel = Subscriber
                            });

            // Here the message is sent before the modal closes, whereas SaveMultiSelect closes
            // first.
            return ModalService.CloseModalAsync();
        }

        private async Task SaveMultiSelect(SelectionModalModel model)
        {
            if (model == null)
            {
                //Save button is clicked from navigation top bar
                Items.First(i => i.IsAllItems).ModelIsSelected = false;

                //Save selected items and Notify Subscriber - Send event with data
                var list = Items.Where(i => i.ModelIsSelected).Select(i => long.Parse(i.Value)).ToList();

                // The all-items entry was cleared above, so it is left out of the list; every
                // other selected Value must parse as a long.
                await ModalService.CloseModalAsync();

                MessagingCenter.Instance
                                .Send(this, "SelectionChanged", new SelectionModalOutputDto()
                                {
                                    ItemIdsList = list,
                                    SubscriberViewModel = Subscriber
                                });
            }
            else
            {
                if (model.IsAllItems)
                {
                    // The new state is taken from the all-items entry before the loop. For
                    // example, if it is unchecked, every item, including that entry, becomes
                    // checked.
                    var selectedBoolean = !model.ModelIsSelected;

                    //Check\uncheck all checkboxes
                    foreach (var item in Items)
                    {
                        item.ModelIsSelected = selectedBoolean;
                    }
                }
                else
                {
                    // Matches by Value string rather than by reference, so a copy of an item still
                    // finds its entry in the collection.
                    var selectedItem = Items.FirstOrDefault(i => i.Value == model.Value);

                    if (selectedItem == null)
                    {
                        // Clicked item was not found in items collection
                        await UserDialogs.Instance.AlertAsync(L.Localize("SelectionModalError"));
                        return;
                    }

                    //Check\uncheck only clicked checkbox
                    selectedItem.ModelIsSelected = !selectedItem.ModelIsSelected;

                    //Uncheck "Select All" checkbox if any checkbox is unchecked
                    if (Items.Any(i => !i.ModelIsSelected))
                    {
                        // Example: with three items and "all" ticked, unchecking one leaves an
                        // unticked item, so "all" is cleared here.
                        Items.First(i => i.IsAllItems).ModelIsSelected = false;
                    }

                    //Check "Select All" checkbox if all checkboxes are checked
                    if (Items.All(i => i.ModelIsSelected || i.IsAllItems))
                    {
                        // Example: ticking the last unticked regular item makes this true, so
                        // "all" is set even if the block above just cleared it.
                        Items.First(i => i.IsAllItems).ModelIsSelected = true;
                    }
                }

                // The checkbox flags were changed in place, so a change is raised for the whole
                // Items property.
                RaisePropertyChanged(() => Items);
            }
        }

        /// <summary>
        /// Closes the modal without sending any selection message.
        /// </summary>
        private Task CloseModalAsync()
        {
            return ModalService.CloseModalAsync();
        }
    }
}
