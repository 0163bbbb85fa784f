/*
 * Uploads a profile picture as a multipart file to Profile/UploadProfilePicture, outside the
 * api/services/app route, through the injected AbpApiClient. The caller keeps ownership of the
 * stream and must leave it open until the task completes.
 */
using System.IO;
using System.Threading.Tasks;
using Abp.Dependency;
using Ralvavik.Belnetix.ApiClient.Models;

namespace Ralvavik.Belnetix.ApiClient
{
    /// <summary>
    /// The profile endpoint that takes a file.
    /// </summary>
    public class ProxyProfileControllerService : ITransientDependency
    {
        private readonly AbpApiClient _apiClient;

        public ProxyProfileControllerService(AbpApiClient apiClient)
        {
            _apiClient = apiClient;
        }

        public Task<UploadProfilePictureOutput> UploadProfilePicture(Stream stream, string fileName)
        {
            return _apiClient.PostFileAsync<UploadProfilePictureOutput>("Profile/UploadProfilePicture", stream, fileName);
        }
    }
}
