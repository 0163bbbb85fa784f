/*
 * Drives a paged list of absence reports that can show either carer-submitted or teacher-submitted
 * reports. InitializeAsync asks the service for the user's roles and for whether they have active
 * children, picks the list mode, and loads the first page. GetAbsences is the single loader: while
 * IsRefreshing is set it replaces the collection from the start, and otherwise it appends the next
 * page of 10. SwitchList and HandleRefresh share the _isSwitching flag so that a mode switch and a
 * refresh do not both start a load. The load's finally action clears both flags.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using MvvmHelpers;
using System.Threading.Tasks;
using System.Windows.Input;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.AbsenceReporter;
using Ralvavik.Belnetix.AbsenceReporter.Dto;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Models.AbsenceReporter;
using Ralvavik.Belnetix.UI;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views.AbsenceReporter;
using Ralvavik.Belnetix.Dto;
using static Ralvavik.Belnetix.Localization.L;
using Ralvavik.Belnetix.Localization;

namespace Ralvavik.Belnetix.ViewModels.AbsenceReporter
{
    public class AbsenceReporterListViewModel : XamarinViewModel
	{
		#region Properties

        private ObservableRangeCollection<AbsenceReporterAbsenceModel> _absences = new ObservableRangeCollection<AbsenceReporterAbsenceModel>();
        public ObservableRangeCollection<AbsenceReporterAbsenceModel> Absences
        {
            get => _absences;
            set => SetProperty(ref _absences, value);
        }
        private ICommand _loadMoreCommand;
        public ICommand LoadMoreCommand => _loadMoreCommand ?? (_loadMoreCommand = new AsyncCommandWithErrorTracking(LoadMore));
        private ICommand _switchListCommand;
        public ICommand SwitchListCommand => _switchListCommand ?? (_switchListCommand = new AsyncCommandWithErrorTracking(SwitchList));
        private ICommand _openCreateNewAbsenceCommand;
        public ICommand OpenCreateNewAbsenceCommand => _openCreateNewAbsenceCommand ?? (_openCreateNewAbsenceCommand = new AsyncCommandWithErrorTracking(OpenCreateNewAbsence));
        private ICommand _deleteAbsenceCommand;
        public ICommand DeleteAbsenceCommand => _deleteAbsenceCommand ?? (_deleteAbsenceCommand = new AsyncCommandWithErrorTracking<AbsenceReporterAbsenceModel>(DeleteAbsence));
        private ICommand _refreshCommand;
        public ICommand RefreshCommand => _refreshCommand ?? (_refreshCommand = new AsyncCommandWithErrorTracking(HandleRefresh));
        private bool _isRequestFromCarer;

        public bool IsRequestFromCarer
        {
            get => _isRequestFromCarer;
            // The text, the create permission and the labels below all depend on the list mode, so
            // they are re-raised whenever it changes.
            set => SetProperty(ref _isRequestFromCarer, value, () =>
            {
                RaisePropertyChanged(() => ThereIsNoAbsence);
                RaisePropertyChanged(() => CanCreateAbsence);
                RaisePropertyChanged(() => SwitchListText);
                RaisePropertyChanged(() => StudentOrChild);
            });
        }

		private bool _hasAbsences;
        public bool HasAbsences
        {
            get => _hasAbsences;
            set => SetProperty(ref _hasAbsences, value);
        }

        private bool _canLoadMore;
        public bool CanLoadMore
        {
            get => _canLoadMore;
            set => SetProperty(ref _canLoadMore, value);
        }

        public string ThereIsNoAbsence => Localize(IsRequestFromCarer ? "NoCarerAbsenceReports" : "NoStudentAbsenceReports");
        /// <summary>
        /// In carer mode, a carer may create only if they have active children. Otherwise creation
        /// is allowed only in student mode for a teacher. For example, a teacher-only user in
        /// student mode gets true.
        /// </summary>
        public bool CanCreateAbsence => (IsRequestFromCarer && IsCarer ? CarerHasActiveChildren : !IsRequestFromCarer && IsTeacher);

        private bool _carerHasActiveChildren;
        public bool CarerHasActiveChildren
        {
            get => _carerHasActiveChildren;
            set => SetProperty(ref _carerHasActiveChildren, value, () => RaisePropertyChanged(() => CanCreateAbsence));
        }

        /// <summary>
        /// Labels the opposite list, so in carer mode the switch button reads MyStudents.
        /// </summary>
        public string SwitchListText => Localize(IsRequestFromCarer ? "MyStudents" : "MyChildren");
        public string StudentOrChild => Localize(IsRequestFromCarer ? "Child" : "Student");

        public bool IsCarer { get; set; }
        public bool IsTeacher { get; set; }
        public bool IsTeacherAndCarer => IsCarer && IsTeacher;

        private readonly IAbsenceReporterAppService _absenceReporterAppService;
        private bool _isSwitching;

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        #endregion

        public AbsenceReporterListViewModel(IAbsenceReporterAppService absenceReporterAppService)
        {
            _absenceReporterAppService = absenceReporterAppService;
        }

        #region Methods

        public override Task InitializeAsync(object navigationData)
        {
            return SetBusyAsync(async () =>
            {
                await WebRequestExecuter.Execute(() => _absenceReporterAppService.CheckRole(),
                    result =>
                    {
                        IsCarer = result.IsCarer;
                        IsTeacher = result.IsTeacher;
                        // Starts in carer mode only for users who are carers but not teachers.
                        // Teachers, including users who hold both roles, start with the student
                        // list.
                        IsRequestFromCarer = IsCarer && !IsTeacher;

                        RaisePropertyChanged(() => CanCreateAbsence);
                        RaisePropertyChanged(() => SwitchListText);
                        RaisePropertyChanged(() => IsTeacherAndCarer);

                        return Task.CompletedTask;
                    });

                await WebRequestExecuter.Execute(() => _absenceReporterAppService.GetCheckCarerHasActiveChildren(), result =>
                {
                    CarerHasActiveChildren = result;
                    return Task.CompletedTask;
                });

                // Navigation data, when given, overrides the role-based mode. It must be a boxed
                // bool, or the cast throws.
                if (navigationData != null)
                {
                    IsRequestFromCarer = (bool)navigationData;
                }

                await GetAbsences();
            });
        }

        public Task LoadMore()
        {
            // IsRefreshing is normally false here, so the skip count is the current item count and
            // the next page is appended.
            return SetBusyAsync(GetAbsences);
        }

        public async Task DeleteAbsence(AbsenceReporterAbsenceModel item)
        {
            var confirm = await UserDialogHelper.Confirmation("AreYouSureYouWantToDeleteAbsenceReport", LocalizationSource.RemoteTranslation);

            if (confirm)
            {
                await SetBusyAsync(async () =>
                {
                    // The item is removed from the local list only after the delete request
                    // succeeds. The list is not reloaded.
                    await WebRequestExecuter.Execute(() => _absenceReporterAppService.DeleteAbsenceReport(new EntityDto<long>(item.Id)),
                        () =>
                        {
                            Absences.Remove(item);
                            return Task.CompletedTask;
                        });

                    RaisePropertyChanged(() => Absences);
                });
            }
        }

        public Task SwitchList()
        {
            // Both flags are set before the mode flips. IsRefreshing makes GetAbsences replace the
            // list from offset 0, and _isSwitching makes HandleRefresh ignore refresh requests
            // until the load's finally action clears it.
            _isSwitching = true;
            IsRefreshing = true;
            IsRequestFromCarer = !IsRequestFromCarer;
            RaisePropertyChanged(() => SwitchListText);

            return GetAbsences();
        }

        public Task OpenCreateNewAbsence()
        {
            return NavigationService.SetDetailPageAsync(typeof(AbsenceReporterCreateView), IsRequestFromCarer);
        }

        public Task GetAbsences()
        {
            // For example, with 20 items loaded and no refresh, SkipCount is 20 and the request
            // asks for items 21 to 30.
            var input = new GetAbsenceInputDto
            {
                GroupId = null,
                IsRequestFromCarer = IsRequestFromCarer,
                MaxResultCount = 10,
                SchoolyearId = null,
                SearchStudentText = "",
                SkipCount = IsRefreshing ? 0 : Absences.Count
            };

            return WebRequestExecuter.Execute(() => _absenceReporterAppService.GetAbsences(input),
                result =>
                {
                    if (IsRefreshing)
                    {
                        // A refresh assigns a new mapped collection through the property setter,
                        // so bindings see the change.
                        Absences = ObjectMapper.Map<ObservableRangeCollection<AbsenceReporterAbsenceModel>>(result.Items);
                    }
                    else
                    {
                        Absences.AddRange(ObjectMapper.Map<IList<AbsenceReporterAbsenceModel>>(result.Items), NotifyCollectionChangedAction.Add);
                    }

                    HasAbsences = result.TotalCount > 0;

                    // Paging stops when the local count equals the server total. For example, with
                    // a total of 23, the third load brings the count to 23 and CanLoadMore becomes
                    // false.
                    CanLoadMore = !(Absences.Count == result.TotalCount);

                    return Task.CompletedTask;
                },
                null,
                finallyAction: () =>
                {
                    IsRefreshing = false;
                    _isSwitching = false;
                });
        }

        private Task HandleRefresh()
        {
            // The skip count is 0 only while IsRefreshing is true, so this call replaces the list
            // only if that flag was set before it runs. Otherwise it appends.
            return !_isSwitching ? GetAbsences() : Task.CompletedTask;
        }
        #endregion
    }
}
