/*
 * Shows a list of message recipients passed in as navigation data and closes its modal when the
 * user goes back.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmHelpers;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Models.Messages;
using Ralvavik.Belnetix.Messages.Dto;
using Ralvavik.Belnetix.ViewModels.Base;
using System.Windows.Input;
using Ralvavik.Belnetix.Localization;

namespace Ralvavik.Belnetix.ViewModels.Messages
{
    public class MessageRecipientModalViewModel : XamarinViewModel
    {
        private ICommand _goBack;
        public ICommand BackCommand => _goBack ?? (_goBack = new AsyncCommandWithErrorTracking(GoBack));

        private ObservableRangeCollection<UserMessageToUserModel> _recipients = new();
        public ObservableRangeCollection<UserMessageToUserModel> Recipients
        {
            get => _recipients;
            set => SetProperty(ref _recipients, value);
        }

        public override Task InitializeAsync(object navigationData)
        {
            return SetBusyAsync(() =>
            {
                // navigationData must be a List<UserMessageToUserOutputDto>; any other type throws
                // InvalidCastException.
                var recipientDtos = (List<UserMessageToUserOutputDto>) navigationData;
                // AddRange appends to the existing collection, so calling InitializeAsync twice on
                // one instance lists each recipient twice.
                Recipients.AddRange(ObjectMapper.Map<IList<UserMessageToUserModel>>(recipientDtos));
                return Task.CompletedTask;
            });
        }
        private async Task GoBack()
        {
            await ModalService.CloseModalAsync();
        }
    }
}
