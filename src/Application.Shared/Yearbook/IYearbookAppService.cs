using System.Threading.Tasks;
using Abp.Application.Services;
using Ralvavik.Belnetix.Yearbook.Dto;

namespace Ralvavik.Belnetix.Yearbook
{
    public interface IYearbookAppService : IApplicationService
    {
        /// <summary>
        /// Returns the address that opens the yearbook for the user.
        /// </summary>
        Task<string> OpenKlasboek(UserDataDto input);
    }
}
