/*
 * User-list contracts: a row with a long id, names and email, and a create-or-update input that
 * has no fields.
 */
using Abp.Application.Services.Dto;

namespace Ralvavik.Belnetix.Authorization.Users.Dto
{
    public class UserListDto : EntityDto<long>
    {
        public string Name { get; set; }

        public string Surname { get; set; }

        public string UserName { get; set; }

        public string EmailAddress { get; set; }
    }

    public class CreateOrUpdateUserInput
    {
    }
}
