namespace Ralvavik.Belnetix.Services.Permission
{
    /// <summary>
    /// The phone permissions the app asks for.
    /// </summary>
    public enum PermissionEnum
    {
        Camera,
        Photos,
        StorageRead,
        StorageWrite
    }
}
