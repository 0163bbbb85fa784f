/*
 * Declares how the session is kept between runs. The authenticate result, the login information
 * and the device id each have a store call and a retrieve call. A list of stored users has calls
 * to save it, to add, update, find and remove entries (the current one included), and to clear the
 * session.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ralvavik.Belnetix.ApiClient.Models;
using Ralvavik.Belnetix.Sessions.Dto;

namespace Ralvavik.Belnetix.Services.Storage
{
    public interface IDataStorageService
    {
        List<DataStorageUser> DataStorageUsers { get; set; }

        Task StoreAuthenticateResultAsync(AbpAuthenticateResultModel authenticateResult);

        AbpAuthenticateResultModel RetrieveAuthenticateResult();

        Task StoreLoginInfoAsync(GetCurrentLoginInformationsOutput loginInfo);

        GetCurrentLoginInformationsOutput RetrieveLoginInfo();

        Task StoreDeviceId(long? deviceId);

        long? RetrieveDeviceId();

        void ClearSessionPersistance();

        Task SaveAccountList();

        Task SaveUserToDataStorageList();

        DataStorageUser GetCurrentDataStorageUser();

        bool CheckIfThisIsCurrentAccount(DataStorageUser dataStorageUser);

        Task UpdateUserInformation(DataStorageUser dataStorageUser);

        Task RemoveUserFromDataStorage(int index);

        Task RemoveCurrentUserFromDataStorage();
    }
}
