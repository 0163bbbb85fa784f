using System.IO;
using System.Threading.Tasks;
using Abp.ObjectMapping;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Attachment.Dto;
using Ralvavik.Belnetix.Core.Dependency;
using Ralvavik.Belnetix.Models.Common;

namespace Ralvavik.Belnetix.Helpers
{
    public static class FileUploadHelper
    {
        /// <summary>
        /// The server's upload address; the file goes as the multipart field "file".
        /// </summary>
        public const string UploadPath = "Attachment/UploadAttachment";

        /// <summary>
        /// Uploads the file and returns the attachment the server made of it. A file the server
        /// refuses comes back with Success false and the Reason to show; an error answer is thrown.
        /// </summary>
        public static async Task<AttachmentModel> UploadAsync(Stream stream, string fileName)
        {
            var apiClient = DependencyResolver.Resolve<AbpApiClient>();
            var attachment = await apiClient.PostFileAsync<GetAttachmentOutputDto>(UploadPath, stream, fileName);

            return DependencyResolver.Resolve<IObjectMapper>().Map<AttachmentModel>(attachment);
        }
    }
}
