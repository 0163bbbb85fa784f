// Stand-in for the backend: files kept in memory and served back by URL from this machine.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Abp.UI;
using Microsoft.AspNetCore.Http;

namespace StandIn.Server
{
    public static class Files
    {
        public static string Add(Store store, string name, byte[] bytes)
        {
            var id = Guid.NewGuid().ToString("N");
            store.Files[id] = new StoredFile { Name = name, ContentType = ContentType(name), Bytes = bytes };
            return id;
        }

        /// <summary>The address of a stored file, on the host the request came to.</summary>
        public static string Url(Session session, string id)
        {
            return id == null ? null : session.BaseUrl + "files/" + id;
        }

        public static async Task<object> Upload(HttpContext context, Store store, Session session)
        {
            session.RequireUser();
            var file = context.Request.Form.Files.FirstOrDefault() ?? throw new UserFriendlyException("No file was sent.");
            using (var stream = new MemoryStream())
            {
                await file.CopyToAsync(stream);
                var id = Add(store, file.FileName, stream.ToArray());
                return new { fileName = id, url = Url(session, id) };
            }
        }

        public static async Task Serve(HttpContext context, Store store)
        {
            if (!store.Files.TryGetValue((string)context.Request.RouteValues["id"], out var file))
            {
                context.Response.StatusCode = 404;
                return;
            }

            context.Response.ContentType = file.ContentType;
            await context.Response.Body.WriteAsync(file.Bytes);
        }

        private static string ContentType(string name)
        {
            switch (Path.GetExtension(name ?? "").ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".png":
                    return "image/png";
                case ".mp4":
                    return "video/mp4";
                case ".pdf":
                    return "application/pdf";
                default:
                    return "application/octet-stream";
            }
        }
    }
}
