/*
 * Keeps the current session and a list of stored accounts on top of IDataStorageManager. The
 * account list is loaded once in the constructor and then lives in memory in this singleton;
 * changes reach storage only through SaveAccountList, which every mutating method ends with. The
 * current account is whichever entry matches the stored login info by user and tenant id. So
 * StoreAuthenticateResultAsync and StoreLoginInfoAsync must run before SaveUserToDataStorageList,
 * or the wrong session is recorded.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Dependency;
using Ralvavik.Belnetix.ApiClient.Models;
using Ralvavik.Belnetix.Core.DataStorage;
using Ralvavik.Belnetix.Sessions.Dto;

namespace Ralvavik.Belnetix.Services.Storage
{
    /// <summary>
    /// The current session (tokens and login info), the device id and the list of stored accounts,
    /// kept through the data storage manager.
    /// </summary>
    public class DataStorageService : IDataStorageService, ISingletonDependency
    {
        private const string AuthenticateResultKey = "AuthenticateResult";
        private const string LoginInfoKey = "LoginInfo";
        private const string DeviceIdKey = "DeviceId";
        private const string DataStorageUsersKey = "DataStorageUsers";

        private readonly IDataStorageManager _dataStorageManager;

        public DataStorageService(IDataStorageManager dataStorageManager)
        {
            _dataStorageManager = dataStorageManager;
            // An empty list is the fallback when no list was stored yet.
            DataStorageUsers = _dataStorageManager.Retrieve(DataStorageUsersKey, new List<DataStorageUser>());
        }

        public List<DataStorageUser> DataStorageUsers { get; set; }

        public Task StoreAuthenticateResultAsync(AbpAuthenticateResultModel authenticateResult)
        {
            return _dataStorageManager.StoreAsync(AuthenticateResultKey, authenticateResult);
        }

        public AbpAuthenticateResultModel RetrieveAuthenticateResult()
        {
            return _dataStorageManager.Retrieve<AbpAuthenticateResultModel>(AuthenticateResultKey);
        }

        public Task StoreLoginInfoAsync(GetCurrentLoginInformationsOutput loginInfo)
        {
            return _dataStorageManager.StoreAsync(LoginInfoKey, loginInfo);
        }

        public GetCurrentLoginInformationsOutput RetrieveLoginInfo()
        {
            return _dataStorageManager.Retrieve<GetCurrentLoginInformationsOutput>(LoginInfoKey);
        }

        public Task StoreDeviceId(long? deviceId)
        {
            return _dataStorageManager.StoreAsync(DeviceIdKey, deviceId);
        }

        public long? RetrieveDeviceId()
        {
            return _dataStorageManager.Retrieve<long?>(DeviceIdKey);
        }

        /// <summary>
        /// Removes only the session keys; the device id and the account list stay stored.
        /// </summary>
        public void ClearSessionPersistance()
        {
            _dataStorageManager.RemoveIfExistsAsync(AuthenticateResultKey);
            _dataStorageManager.RemoveIfExistsAsync(LoginInfoKey);
        }

        public Task SaveAccountList()
        {
            return _dataStorageManager.StoreAsync(DataStorageUsersKey, DataStorageUsers);
        }

        /// <summary>
        /// Adds the current session to the stored accounts, replacing the entry of the same user.
        /// </summary>
        public Task SaveUserToDataStorageList()
        {
            // Builds the entry from the stored session, so it holds whatever was last stored.
            var user = new DataStorageUser
            {
                AuthenticateResult = RetrieveAuthenticateResult(),
                LoginInfo = RetrieveLoginInfo()
            };

            // Replacing rather than appending keeps one entry per user and tenant. With no stored
            // login info, nothing matches and the entry is appended.
            var index = DataStorageUsers.FindIndex(CheckIfThisIsCurrentAccount);
            if (index >= 0)
            {
                DataStorageUsers[index] = user;
            }
            else
            {
                DataStorageUsers.Add(user);
            }

            return SaveAccountList();
        }

        public DataStorageUser GetCurrentDataStorageUser()
        {
            return DataStorageUsers.Find(CheckIfThisIsCurrentAccount);
        }

        public bool CheckIfThisIsCurrentAccount(DataStorageUser dataStorageUser)
        {
            // Reads the stored login info on every call, so a FindIndex over five entries
            // deserializes it five times.
            var current = RetrieveLoginInfo();
            // Both users must be present, and user ids and tenant ids must both match. Two logins
            // without a tenant count as the same tenant, since null equals null here, while user 7
            // in tenant 3 and user 7 in tenant 4 are different accounts.
            return current?.User != null && dataStorageUser?.LoginInfo?.User != null
                   && current.User.Id == dataStorageUser.LoginInfo.User.Id
                   && current.Tenant?.Id == dataStorageUser.LoginInfo.Tenant?.Id;
        }

        public async Task UpdateUserInformation(DataStorageUser dataStorageUser)
        {
            // The stored login info is overwritten only for the current account. The list is saved
            // as it stands, so a change is kept only if dataStorageUser is an entry of
            // DataStorageUsers.
            if (CheckIfThisIsCurrentAccount(dataStorageUser))
            {
                await StoreLoginInfoAsync(dataStorageUser.LoginInfo);
            }

            await SaveAccountList();
        }

        public Task RemoveUserFromDataStorage(int index)
        {
            // An index outside the list throws ArgumentOutOfRangeException before anything is
            // saved.
            DataStorageUsers.RemoveAt(index);
            return SaveAccountList();
        }

        public Task RemoveCurrentUserFromDataStorage()
        {
            // Removes every matching entry, not just the first.
            DataStorageUsers.RemoveAll(CheckIfThisIsCurrentAccount);
            return SaveAccountList();
        }
    }
}
