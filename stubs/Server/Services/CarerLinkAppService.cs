// Stand-in for the backend: registering and linking carers with a group code ("G...") or a
// child's code ("K...").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.UI;
using Ralvavik.Belnetix.CarerLink;
using Ralvavik.Belnetix.CarerLink.Dto;

namespace StandIn.Server
{
    public class CarerLinkAppService : AppServiceBase, ICarerLinkAppService
    {
        private const string UnknownCode = "This activation code is unknown. Check the code on the letter from the school.";

        /// <summary>The school the code belongs to, before the carer has an account.</summary>
        public Task<ValidateCarerCodeOutputDto> ValidateCarerOrGroupCodeBeforeRegister(ValidateCarerCodeInputDto input)
        {
            var (group, pupil) = GroupJoining.Find(Store, input.CarerCode, null);
            var tenant = Store.Tenants.FirstOrDefault(t => t.IsActive && t.Id == (group?.TenantId ?? pupil?.TenantId));
            if (tenant == null)
            {
                return Task.FromResult(new ValidateCarerCodeOutputDto { IsValid = false, ErrorMessage = UnknownCode });
            }

            return Task.FromResult(new ValidateCarerCodeOutputDto { IsValid = true, TenantId = tenant.Id, TenantName = tenant.Name, TenancyCodeName = tenant.TenancyName });
        }

        /// <summary>
        /// Creates the carer at the code's school, links them to the child or group and mails the
        /// confirmation link.
        /// </summary>
        public Task<RegisterAndLinkCarerOutputDto> RegisterAndLinkCarerToChildOrGroup(RegisterAndLinkCarerDto input)
        {
            var (group, pupil) = GroupJoining.Find(Store, input.CarerCode, input.TenantId);
            if (group == null && pupil == null)
            {
                throw new UserFriendlyException(UnknownCode);
            }

            var data = input.User;
            if (data == null || string.IsNullOrWhiteSpace(data.Name) || string.IsNullOrWhiteSpace(data.Surname) || string.IsNullOrWhiteSpace(data.EmailAddress))
            {
                throw new UserFriendlyException("Name, surname and email address are required.");
            }

            if (Store.Users.Any(u => u.TenantId == input.TenantId && string.Equals(u.EmailAddress, data.EmailAddress.Trim(), StringComparison.OrdinalIgnoreCase)))
            {
                throw new UserFriendlyException("There is already an account with this email address at this school.", "Sign in, then link with the code from the menu.");
            }

            var problem = ProfileAppService.PasswordProblem(data.Password);
            if (problem != null)
            {
                throw new UserFriendlyException(problem);
            }

            var user = new User
            {
                Id = Store.NextId(),
                TenantId = input.TenantId,
                UserName = string.IsNullOrWhiteSpace(data.UserName) ? data.EmailAddress.Trim() : data.UserName.Trim(),
                Name = data.Name.Trim(),
                Surname = data.Surname.Trim(),
                EmailAddress = data.EmailAddress.Trim(),
                Password = data.Password,
                Roles = new List<string> { "Carer" },
                RegistrationStatus = "Accepted",
                IsEmailConfirmed = false
            };
            Store.Users.Add(user);
            if (group != null)
            {
                GroupJoining.JoinGroup(Store, user, group);
            }
            else
            {
                GroupJoining.LinkChild(Store, user, pupil);
            }

            AccountAppService.SendConfirmationLink(Store, Session, user);
            return Task.FromResult(new RegisterAndLinkCarerOutputDto { UserId = user.Id, LinkedToGroup = group != null });
        }

        /// <summary>Links the signed-in user to another child or group of their school.</summary>
        public Task<LinkCarerOutputDto> LinkCarerToChildOrGroup(LinkCarerDto input)
        {
            var user = CurrentUser;
            var (group, pupil) = GroupJoining.Find(Store, input.CarerCode, user.TenantId);
            if (group == null && pupil == null)
            {
                return Task.FromResult(new LinkCarerOutputDto { ErrorMessage = UnknownCode });
            }

            try
            {
                if (group != null)
                {
                    GroupJoining.JoinGroup(Store, user, group);
                }
                else
                {
                    GroupJoining.LinkChild(Store, user, pupil);
                }
            }
            catch (UserFriendlyException exception)
            {
                return Task.FromResult(new LinkCarerOutputDto { ErrorMessage = exception.Message });
            }

            return Task.FromResult(new LinkCarerOutputDto { Success = true, LinkedToGroup = group != null });
        }
    }
}
