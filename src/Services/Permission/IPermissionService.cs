using System.Threading.Tasks;

namespace Ralvavik.Belnetix.Services.Permission
{
    public interface IPermissionService
    {
        /// <summary>
        /// Whether the signed-in user was granted the permission (e.g. "Pages.Administration.Groups")
        /// in the loaded user configuration.
        /// </summary>
        bool HasPermission(string permissionName);

        /// <summary>
        /// Whether the app may use the phone's camera, photos or storage; asks the user when not
        /// yet decided.
        /// </summary>
        Task<bool> GetDevicePermissions(PermissionEnum permission);
    }
}
