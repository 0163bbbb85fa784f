// Stand-in for the backend: profile pictures, with a blank picture for users who have none.
using System;

namespace StandIn.Server
{
    public static class ProfilePictures
    {
        /// <summary>A blank 1x1 PNG: the default picture (missing art is a blank placeholder).</summary>
        private static readonly byte[] Blank = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAQAAAC1HAwCAAAAC0lEQVR42mP8/x8AAwMCAO+ip1sAAAAASUVORK5CYII=");

        public const string DefaultId = "default-profile-picture";

        public static string Url(Session session, User user)
        {
            if (!session.Store.Files.ContainsKey(DefaultId))
            {
                session.Store.Files[DefaultId] = new StoredFile { Name = "default.png", ContentType = "image/png", Bytes = Blank };
            }

            return Files.Url(session, user.ProfilePictureId ?? DefaultId);
        }
    }
}
