using Newtonsoft.Json;

namespace Ralvavik.Belnetix.Services
{
    public static class ObjectCopy
    {
        /// <summary>
        /// A deep copy made through JSON, so editing the copy (or its lists) leaves the original
        /// unchanged. Only the public read-write properties are copied.
        /// </summary>
        public static T Copy<T>(T source)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }
    }
}
