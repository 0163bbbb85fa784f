/*
 * Shows, in a modal, the users who liked an item. InitializeAsync maps the passed
 * GetUserToLikeOutputDto list to UserToLikeModel items inside a busy scope, and BackCommand closes
 * the modal.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;
using MvvmHelpers;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Models.Timeline;
using Ralvavik.Belnetix.Timeline.Dto;
using Ralvavik.Belnetix.ViewModels.Base;
using System.Windows.Input;

namespace Ralvavik.Belnetix.ViewModels.Timeline
{
    public class LikesFromUsersModalViewModel : XamarinViewModel
    {
        private ICommand _backCommand;
        private ObservableRangeCollection<UserToLikeModel> _userLikes = new ObservableRangeCollection<UserToLikeModel>();
        public ICommand BackCommand => _backCommand ?? (_backCommand = new AsyncCommandWithErrorTracking(GoBack));

        public ObservableRangeCollection<UserToLikeModel> UserLikes
        {
            get => _userLikes;
            set => SetProperty(ref _userLikes, value);
        }

        public override Task InitializeAsync(object navigationData)
        {
            return SetBusyAsync(() =>
            {
                var timelineUserLikes = (List<GetUserToLikeOutputDto>)navigationData;
                // navigationData must be a List<GetUserToLikeOutputDto>. The mapped items are
                // appended to whatever UserLikes already holds, using the Add notification mode,
                // so initializing twice adds the same users again.
                UserLikes.AddRange(ObjectMapper.Map<IList<UserToLikeModel>>(timelineUserLikes), NotifyCollectionChangedAction.Add);
                return Task.CompletedTask;
            });
        }

        private Task GoBack()
        {
            return ModalService.CloseModalAsync();
        }
    }
}
