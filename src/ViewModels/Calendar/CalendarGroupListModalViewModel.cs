/*
 * Modal that lists the groups of one calendar event, received as navigation data, with a back
 * command that closes the modal.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralvavik.Belnetix.Calendar.Dto;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.ViewModels.Base;

namespace Ralvavik.Belnetix.ViewModels.Calendar
{
    public class CalendarGroupListModalViewModel : XamarinViewModel
    {
        private ICommand _backCommand;
        /// <summary>
        /// Created on first access and reused afterwards, so bindings always get the same command
        /// instance.
        /// </summary>
        public ICommand BackCommand => _backCommand ?? (_backCommand = new AsyncCommandWithErrorTracking(GoBack));

        private List<GroupOutputDto> _groups = new List<GroupOutputDto>();
        public List<GroupOutputDto> Groups
        {
            get => _groups;
            set => SetProperty(ref _groups, value);
        }

        public override async Task InitializeAsync(object navigationData)
        {
            await SetBusyAsync(() =>
            {
                // navigationData must be a List<GroupOutputDto>, as CalendarListViewModel passes
                // it; any other type makes the cast throw, and null leaves Groups null.
                Groups = (List<GroupOutputDto>)navigationData;
                return Task.CompletedTask;
            });
        }
        
        private async Task GoBack()
        {
            await ModalService.CloseModalAsync();
        }
    }
}
