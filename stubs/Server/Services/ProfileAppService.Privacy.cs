// Stand-in for the backend: the privacy answers of a user or of a carer's child.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.UI;
using Ralvavik.Belnetix.PrivacySettings.Dto;

namespace StandIn.Server
{
    public partial class ProfileAppService
    {
        public Task<List<UserPrivacySettingsDto>> GetPrivacySettings(EntityDto<long> input)
        {
            var user = OwnOrChild(input.Id);
            if (!user.PrivacySettings.Any())
            {
                return Task.FromResult(new List<UserPrivacySettingsDto> { new UserPrivacySettingsDto { PrivacyQuestionType = PrivacyQuestionType.SchoolWapps } });
            }

            return Task.FromResult(user.PrivacySettings.ToList());
        }

        public Task UpdatePrivacySettings(UpdatePrivacySettingsInput input)
        {
            OwnOrChild(input.UserId).PrivacySettings = input.Settings ?? new List<UserPrivacySettingsDto>();
            return Task.CompletedTask;
        }

        /// <summary>The caller, or one of the caller's children; anyone else is refused.</summary>
        private User OwnOrChild(long userId)
        {
            var user = CurrentUser;
            if (userId != user.Id && !Store.ChildLinks.Any(l => l.CarerId == user.Id && l.PupilId == userId))
            {
                throw new UserFriendlyException("You may only change your own privacy settings or those of your children.");
            }

            return Store.Users.First(u => u.Id == userId);
        }
    }
}
