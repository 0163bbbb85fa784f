/*
 * Declares one call, LoginWithMoo, that starts a login.
 */
using System.Threading.Tasks;

namespace Ralvavik.Belnetix.Services.Account
{
    public interface IOAuthService
    {
        Task LoginWithMoo();
    }
}
