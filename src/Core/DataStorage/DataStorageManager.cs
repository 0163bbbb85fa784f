/*
 * Stores each value as a JSON string under its key and reads it back by deserializing it. Every
 * write or removal also asks the platform to persist all properties.
 */
using System.Threading.Tasks;
using Abp.Dependency;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.Core.DataStorage
{
    /// <summary>
    /// Keeps values as JSON in the application's properties, which the platform saves so that a
    /// restarted app finds them.
    /// </summary>
    public class DataStorageManager : IDataStorageManager, ISingletonDependency
    {
        public bool HasKey(string key)
        {
            return Application.Current.Properties.ContainsKey(key);
        }

        public T Retrieve<T>(string key, T defaultValue = default(T))
        {
            // Falls back to defaultValue when the key is missing or holds a non-string value,
            // although HasKey still reports such a key. For example, StoreAsync with 42 stores the
            // text 42, and Retrieve<long?> then gives back 42.
            return Application.Current.Properties.TryGetValue(key, out var value) && value is string json
                ? JsonConvert.DeserializeObject<T>(json)
                : defaultValue;
        }

        public Task StoreAsync<T>(string key, T value)
        {
            Application.Current.Properties[key] = JsonConvert.SerializeObject(value);
            return Application.Current.SavePropertiesAsync();
        }

        public Task RemoveIfExistsAsync(string key)
        {
            // Removing a missing key does nothing, and the save still runs.
            Application.Current.Properties.Remove(key);
            return Application.Current.SavePropertiesAsync();
        }
    }
}
