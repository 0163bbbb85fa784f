/*
 * Builds embedded resource names for images under the UI assets namespace by joining that
 * namespace, an Images segment and a file name.
 */
namespace Ralvavik.Belnetix.UI.Assets
{
    public static class AssetsHelper
    {
        public const string AssetsNamespace = "Ralvavik.Belnetix.UI.Assets";

        /// <summary>
        /// Recomputed on every read; it yields the resource name for Person.png.
        /// </summary>
        public static string ProfileImagePlaceholderNamespace => GetImageNamespace("Person.png");

        /// <summary>
        /// Builds the embedded resource name. "Person.png" becomes
        /// "Ralvavik.Belnetix.UI.Assets.Images.Person.png".
        /// </summary>
        public static string GetImageNamespace(string fileName)
        {
            return $"{AssetsNamespace}.Images.{fileName}";
        }
    }
}
