/*
 * Answers two kinds of permission question: server permissions from the loaded user configuration,
 * and device permissions through Xamarin.Essentials, where each check asks the user only if the
 * permission is not yet granted. It is registered as transient and holds no state.
 */
using System.Threading.Tasks;
using Abp.Dependency;
using Ralvavik.Belnetix.ApiClient;
using Xamarin.Essentials;

namespace Ralvavik.Belnetix.Services.Permission
{
    public class PermissionService : IPermissionService, ITransientDependency
    {
        /// <summary>
        /// False while no configuration is loaded.
        /// </summary>
        public bool HasPermission(string permissionName)
        {
            var grantedPermissions = UserConfigurationManager.Configuration?.Auth?.GrantedPermissions;
            // A permission counts only if its name is a key in GrantedPermissions; the value
            // stored under that key is not read.
            return grantedPermissions != null && grantedPermissions.ContainsKey(permissionName);
        }

        public Task<bool> GetDevicePermissions(PermissionEnum permission)
        {
            switch (permission)
            {
                case PermissionEnum.Camera:
                    return CheckAndRequestAsync<Permissions.Camera>();
                case PermissionEnum.Photos:
                    return CheckAndRequestAsync<Permissions.Photos>();
                case PermissionEnum.StorageRead:
                    return CheckAndRequestAsync<Permissions.StorageRead>();
                // Covers StorageWrite and any other enum value.
                default:
                    return CheckAndRequestAsync<Permissions.StorageWrite>();
            }
        }

        /// <summary>
        /// Asks only when the permission is not granted yet.
        /// </summary>
        private static async Task<bool> CheckAndRequestAsync<TPermission>() where TPermission : Permissions.BasePermission, new()
        {
            if (await Permissions.CheckStatusAsync<TPermission>() == PermissionStatus.Granted)
            {
                return true;
            }

            // Any status but Granted, such as Denied or Restricted, yields false.
            return await Permissions.RequestAsync<TPermission>() == PermissionStatus.Granted;
        }
    }
}
