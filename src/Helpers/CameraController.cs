using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Ralvavik.Belnetix.Core.Dependency;
using Ralvavik.Belnetix.Services.Permission;

namespace Ralvavik.Belnetix.Helpers
{
    public class CameraController
    {
        /// <summary>
        /// Null when the phone has no usable camera, camera access is refused or the user takes
        /// no photo. The caller disposes the file.
        /// </summary>
        public async Task<MediaFile> TakePhoto(StoreCameraMediaOptions options)
        {
            await CrossMedia.Current.Initialize();
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                return null;
            }

            var permissionService = DependencyResolver.Resolve<IPermissionService>();
            if (!await permissionService.GetDevicePermissions(PermissionEnum.Camera))
            {
                return null;
            }

            return await CrossMedia.Current.TakePhotoAsync(options);
        }
    }
}
