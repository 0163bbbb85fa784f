namespace Ralvavik.Belnetix.ApiClient
{
    /// <summary>
    /// The server's address. The host sets it at start; the app names no address of its own.
    /// </summary>
    public static class ApiUrlConfig
    {
        public static string BaseUrl { get; set; }
    }
}
