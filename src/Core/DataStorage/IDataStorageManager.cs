/*
 * Declares a key-value store: check a key, read with a fallback, and write or remove
 * asynchronously.
 */
using System.Threading.Tasks;

namespace Ralvavik.Belnetix.Core.DataStorage
{
    public interface IDataStorageManager
    {
        bool HasKey(string key);

        T Retrieve<T>(string key, T defaultValue = default(T));

        Task StoreAsync<T>(string key, T value);

        Task RemoveIfExistsAsync(string key);
    }
}
