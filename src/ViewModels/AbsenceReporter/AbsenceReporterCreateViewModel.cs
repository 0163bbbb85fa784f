/*
 * Runs a screen for reporting an absence, either for a carer's own children or for a teacher's
 * students arranged in groups. InitializeAsync takes a bool from navigation that picks the mode,
 * then loads a flat child list or groups with their students. OpenSelectionModal shows a flat or
 * tree selection modal built from the current IsSelected flags. The chosen ids come back through
 * the "SelectionChanged" subscriptions made in PageAdded, which reset the flags and rebuild
 * SelectedChildren. SendAbsence turns the chosen day into an end-of-day UTC time, validates the
 * report and sends it, then opens the list view in the same mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Abp.Timing;
using MvvmHelpers;
using Ralvavik.Belnetix.AbsenceReporter;
using Ralvavik.Belnetix.AbsenceReporter.Dto;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Extensions;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Models.AbsenceReporter;
using Ralvavik.Belnetix.Models.Common;
using Ralvavik.Belnetix.UI;
using Ralvavik.Belnetix.Validations;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.ViewModels.Common;
using Ralvavik.Belnetix.Views;
using Ralvavik.Belnetix.Views.AbsenceReporter;
using Ralvavik.Belnetix.Views.Common;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.ViewModels.AbsenceReporter
{
    public class AbsenceReporterCreateViewModel : XamarinViewModel
    {
        private MvvmHelpers.ObservableRangeCollection<AbsenceReporterChildModel> _children = new MvvmHelpers.ObservableRangeCollection<AbsenceReporterChildModel>();
        private MvvmHelpers.ObservableRangeCollection<AbsenceReporterGroupModel> _groups = new MvvmHelpers.ObservableRangeCollection<AbsenceReporterGroupModel>();
        /// <summary>
        /// Both selection handlers replace this collection through the setter rather than editing
        /// it, because only the setter raises HasSelectedChildren; RemoveChild edits it in place
        /// and raises the notices by hand instead.
        /// </summary>
        private MvvmHelpers.ObservableRangeCollection<AbsenceReporterChildModel> _selectedChildren = new MvvmHelpers.ObservableRangeCollection<AbsenceReporterChildModel>();
        private ICommand _openSelectionModalCommand;
        private ICommand _removeChildrenCommand;
        private ICommand _sendAbsenceCommand;
        private bool _isRequestFromCarer;
        private DateTime? _absenceStartDate;
        private string _reason;

        /// <summary>
        /// Each command is created on first read and cached, so every binding gets the same
        /// instance.
        /// </summary>
        public ICommand OpenSelectionModalCommand => _openSelectionModalCommand ??
            (_openSelectionModalCommand = new AsyncHttpRequestCommand(OpenSelectionModal));

        public ICommand RemoveChildrenCommand => _removeChildrenCommand ??
            (_removeChildrenCommand = new Command<AbsenceReporterChildModel>(RemoveChild));

        public ICommand SendAbsenceCommand => _sendAbsenceCommand ??
            (_sendAbsenceCommand = new AsyncHttpRequestCommand(SendAbsence));

        private readonly IAbsenceReporterAppService _absenceReporterAppService;

        /// <summary>
        /// These labels have no backing field, so the IsRequestFromCarer setter raises their change
        /// notices to switch the wording between children and students.
        /// </summary>
        public string StudentsOrChildren => IsRequestFromCarer ? L.Localize("Children") : L.Localize("Students");
        public string AddStudentsOrChildren => IsRequestFromCarer ? L.Localize("AddChildren") : L.Localize("AddStudents");

        public bool IsRequestFromCarer
        {
            get
            {
                return _isRequestFromCarer;
            }
            set
            {
                SetProperty(ref _isRequestFromCarer, value, () =>
                {
                    RaisePropertyChanged(() => IsRequestFromCarer);
                    RaisePropertyChanged(() => StudentsOrChildren);
                    RaisePropertyChanged(() => AddStudentsOrChildren);
                });
            }
        }

        /// <summary>
        /// Lower bound for the absence date, taken from the Abp Clock like the default in
        /// AbsenceStartDate.
        /// </summary>
        public DateTime MinDate => Clock.Now;

        public DateTime? AbsenceStartDate
        {
            get
            {
                // The getter never returns null: an unset value, or one set back to null, is
                // replaced with Clock.Now on the next read.
                if (_absenceStartDate == null)
                {
                    _absenceStartDate = Clock.Now;
                }

                return _absenceStartDate;
            }
            set => SetProperty(ref _absenceStartDate, value);
        }

        public ObservableRangeCollection<AbsenceReporterChildModel> Children
        {
            get => _children;
            set => SetProperty(ref _children, value);
        }

        public ObservableRangeCollection<AbsenceReporterGroupModel> Groups
        {
            get => _groups;
            set => SetProperty(ref _groups, value);
        }

        public ObservableRangeCollection<AbsenceReporterChildModel> SelectedChildren
        {
            get => _selectedChildren;
            set => SetProperty(ref _selectedChildren, value, () => { RaisePropertyChanged(() => HasSelectedChildren); });
        }

        public string Reason
        {
            get => _reason;
            set => SetProperty(ref _reason, value);
        }

        /// <summary>
        /// Derived from SelectedChildren, so it is raised by that property's setter and again by
        /// RemoveChild.
        /// </summary>
        public bool HasSelectedChildren => SelectedChildren.Count > 0;

        public AbsenceReporterCreateViewModel(
            IAbsenceReporterAppService absenceReporterAppService
        )
        {
            _absenceReporterAppService = absenceReporterAppService;
        }

        public override Task InitializeAsync(object navigationData)
        {
            // Subscriptions are made before loading, so they already exist when the user opens a
            // modal.
            PageAdded();

            return SetBusyAsync(() =>
            {
                // navigationData must be a boxed bool; a null or any other type makes this
                // unboxing cast throw.
                IsRequestFromCarer = (bool)navigationData;

                if (IsRequestFromCarer)
                {
                    return WebRequestExecuter.Execute(
                        () => _absenceReporterAppService.GetChildren(),
                        result =>
                        {
                            var childrenModels = ObjectMapper.Map<IList<AbsenceReporterChildModel>>(result);
                            // The "all children" entry is added before the fetched children, so it
                            // is first in the list and in the modal built from it.
                            AddAllChildrenOption();
                            Children.AddRange(childrenModels);
                            return Task.CompletedTask;
                        }
                    );
                }
                else
                {
                    return WebRequestExecuter.Execute(
                        () => _absenceReporterAppService.GetGroups(),
                        result =>
                        {
                            var groupModels = ObjectMapper.Map<IList<AbsenceReporterGroupModel>>(result);

                            foreach (var group in groupModels)
                            {
                                // Each group's Students are mapped into group.Children, which is
                                // the list the tree modal and the selection handler both read.
                                var studentChildrenModels = ObjectMapper.Map<IList<AbsenceReporterChildModel>>(group.Students);
                                group.Children.AddRange(studentChildrenModels);
                            }

                            Groups.AddRange(groupModels);
                            return Task.CompletedTask;
                        }
                    );
                }
            });
        }

        public override void PageAdded()
        {
            base.PageAdded();
            NavigationService.ViewModels.Add(this);

            // Both subscriptions use the same message name but different sender types, so each
            // handler only sees results from its own kind of modal; this one serves the grouped
            // student mode.
            MessagingCenter.Instance.SubscribeSafe<TreeSelectionModalViewModel, SelectionModalOutputDto>(this,
            "SelectionChanged", (sender, args) =>
            {
                // Messages aimed at another view model type are ignored, since other screens may
                // share the same modals.
                if (args.SubscriberViewModel != GetType())
                {
                    return;
                }

                if (!IsRequestFromCarer)
                {
                    var children = new MvvmHelpers.ObservableRangeCollection<AbsenceReporterChildModel>();

                    // Per group, every flag is cleared and then set again from the returned ids,
                    // so the selection matches the modal result exactly. A student in several
                    // groups is flagged in each but added once: with ids {5, 7}, where group A
                    // holds 5 and group B holds 5 and 7, the result is 5 from A and 7 from B.
                    foreach (var group in Groups)
                    {
                        var selectItems = group.Children.Where(c => c.IsSelected).ToList();
                        foreach (var selectItem in selectItems)
                        {
                            selectItem.IsSelected = false;
                        }

                        var res = group.Children
                            .Where(g => args.ItemIdsList.Contains(g.Id))
                            .ToList();

                        foreach (var item in res)
                        {
                            item.IsSelected = true;
                        }

                        var selectedChildren = group.Children
                            .Where(c => c.IsSelected &&
                                        children.All(lc => lc.Id != c.Id))
                            .ToList();

                        children.AddRange(selectedChildren);
                    }

                    // Assigning through the setter raises HasSelectedChildren as well.
                    SelectedChildren = children;
                }
            });

            MessagingCenter.Instance.SubscribeSafe<SelectionModalViewModel, SelectionModalOutputDto>(this, "SelectionChanged",
                (sender, args) =>
                {
                    if (args.SubscriberViewModel != GetType())
                    {
                        return;
                    }

                    // Only the carer mode uses the flat modal, so results in student mode are
                    // dropped.
                    if (!IsRequestFromCarer)
                    {
                        return;
                    }

                    var selectedItems = Children
                        .Where(g => g.IsSelected)
                        .ToList();

                    foreach (var selectedItem in selectedItems)
                    {
                        selectedItem.IsSelected = false;
                    }

                    var result = Children
                        .Where(g => args.ItemIdsList.Contains(g.Id))
                        .ToList();

                    foreach (var item in result)
                    {
                        item.IsSelected = true;
                    }

                    // The new list follows the order of Children, not the order of the returned
                    // ids.
                    SelectedChildren = new MvvmHelpers.ObservableRangeCollection<AbsenceReporterChildModel>(Children
                        .Where(g => g.IsSelected)
                        .ToList());
                }
            );
        }

        public override void PageRemoved()
        {
            // Pairs with the subscriptions made in PageAdded. Without this, a removed page would
            // keep receiving selection results. PageService calls this once the page can no longer
            // be reached, and then takes this view model off NavigationService.ViewModels.
            MessagingCenter.Unsubscribe<TreeSelectionModalViewModel, SelectionModalOutputDto>(this, "SelectionChanged");
            MessagingCenter.Unsubscribe<SelectionModalViewModel, SelectionModalOutputDto>(this, "SelectionChanged");
        }

        private Task OpenSelectionModal()
        {
            if (IsRequestFromCarer)
            {
                // Each entry carries the child's current IsSelected flag, so the modal opens with
                // the earlier choice. The Id is passed as a string and comes back in ItemIdsList,
                // where it is matched against Id.
                var selectionChildrenList = Children
                    .Select(x => new SelectionModalModel()
                    {
                        DisplayText = x.Name,
                        Value = x.Id.ToString(),
                        IsSelected = x.IsSelected,
                        IsAllItems = x.AllChildren
                    }).ToList();

                var selectionInput = new SelectionModalInputDto()
                {
                    IsMultiSelect = true,
                    ItemsList = selectionChildrenList,
                    SubscriberViewModel = GetType()
                };

                return ModalService.ShowModalAsync<SelectionModalView>(selectionInput);
            }
            else
            {
                // Groups are headers that cannot be selected themselves; only the child rows
                // beneath them can be picked.
                var selectionGroupsList = new SelectionModalRootModelDto()
                {
                    SubscriberViewModel = GetType(),
                    IsMultiSelect = true,
                    Items = Groups.Select(g => new SelectionModalItemModelDto()
                    {
                        IsSelectable = false,
                        IsMultiSelect = true,
                        DisplayText = g.Name,
                        IsAllItems = false,

                        Items = g.Children
                            .Select(c =>
                                new SelectionModalItemModelDto()
                                {
                                    DisplayText = c.Name,
                                    Value = c.Id.ToString(),
                                    IsSelectable = true,
                                    IsSelected = c.IsSelected,
                                    IsAllItems = c.AllChildren
                                }).ToList()
                    }).ToList()
                };

                // Parent links are set after the tree is built, because an object initializer
                // cannot refer to the item that is still being created.
                SetParentObject(selectionGroupsList.Items);

                return ModalService.ShowModalAsync<TreeSelectionModalView>(selectionGroupsList);
            }
        }

        /// <summary>
        /// Walks the tree depth-first. Top-level items get a null parent, and a null Items list
        /// ends that branch, so here it goes two levels deep.
        /// </summary>
        private void SetParentObject(List<SelectionModalItemModelDto> items,
            SelectionModalItemModelDto parent = null)
        {
            if (items == null)
            {
                return;
            }

            foreach (var item in items)
            {
                item.Parent = parent;
                SetParentObject(item.Items, item);
            }
        }

        /// <summary>
        /// Removes one child from the chosen list and clears its flag in the source lists, so the
        /// next modal does not show it as selected. In student mode, every group holding the same
        /// Id is cleared.
        /// </summary>
        private void RemoveChild(AbsenceReporterChildModel child)
        {
            SelectedChildren.Remove(child);

            if (IsRequestFromCarer)
            {
                Children.First(g => g.Id == child.Id).IsSelected = false;
            }
            else
            {
                foreach (var group in Groups.Where(c => c.Children.Any(ch => ch != null && ch.Id == child.Id)))
                {
                    group.Children.First(c => c.Id == child.Id).IsSelected = false;
                }
            }

            // Remove edits the collection in place without going through the setter, so both
            // notices are raised here.
            RaisePropertyChanged(() => SelectedChildren);
            RaisePropertyChanged(() => HasSelectedChildren);
        }

        private void AddAllChildrenOption()
        {
            // A marker entry, told apart by AllChildren, which the modal gets as IsAllItems.
            var allChildren = new AbsenceReporterChildModel
            {
                Name = L.Localize("AllChildren"),
                AllChildren = true
            };

            Children.Add(allChildren);
        }

        private Task SendAbsence()
        {
            return SetBusyAsync(async () =>
            {
                if (AbsenceStartDate != null)
                {
                    // The chosen day is set to 23:59:59 and converted from local time to UTC, so
                    // any time on today's date passes the check below. For example, picking today
                    // at 10:00 gives 23:59:59 tonight, which is later than now; only an earlier
                    // day is rejected.
                    var absenceStartDate =
                        new DateTime(AbsenceStartDate.Value.Year, AbsenceStartDate.Value.Month, AbsenceStartDate.Value.Day, 23, 59, 59)
                        .ToUniversalTime();

                    if (absenceStartDate < DateTime.UtcNow)
                    {
                        UserDialogHelper.Warn(L.Localize("ExpirationDateBeforeNow"));
                        return;
                    }

                    // StudentIds are taken from SelectedChildren in the order that collection
                    // holds them.
                    var absence = new CreateAbsenceDto
                    {
                        Description = Reason,
                        AbsenceStartDate = absenceStartDate,

                        StudentIds = SelectedChildren
                            .Select(s => s.Id)
                            .ToList()
                    };

                    // Data annotations on the DTO are checked before any request is made; a
                    // failure shows a warning and keeps the user on the form.
                    if (!Validate(absence))
                    {
                        return;
                    }

                    // A refused report shows its error and ends here, so the form stays as it is.
                    await WebRequestExecuter.Execute(() => _absenceReporterAppService.CreateAbsenceReport(absence), throwExceptions: true);
                }

                UserDialogs.Instance.Toast(L.Localize("AbsenceReportedSucceed"));
                // IsRequestFromCarer is passed on so the list view opens in the same mode.
                await NavigationService.SetDetailPageAsync(typeof(AbsenceReporterListView), IsRequestFromCarer);
            });
        }

        /// <summary>
        /// Returns true when the input passes data-annotation validation. Otherwise it shows all
        /// messages together as one warning and returns false.
        /// </summary>
        private static bool Validate(object input)
        {
            var results = DataAnnotationsValidator.Validate(input);

            if (results.IsValid)
            {
                return true;
            }

            UserDialogHelper.Warn(results.ConsolidatedMessage);

            return false;
        }
    }
}
