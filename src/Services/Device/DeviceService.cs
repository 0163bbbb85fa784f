/*
 * Registers this device with the server and keeps its app version, OS version, push token and user
 * links current, keyed by the device id in data storage. Each public method catches any exception
 * inside it, including a missing device id, and passes it to LogCrashAppCenter instead of
 * rethrowing. When that happens, UnregisterDevice returns false. RegisterOnlyDevice is the only
 * method that goes ahead without a stored id, and it may store the id the server returns.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Dependency;
using Microsoft.AppCenter.Crashes;
using Plugin.AzurePushNotification;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Device;
using Ralvavik.Belnetix.Device.Dto;
using Ralvavik.Belnetix.Services.Storage;
using Xamarin.Essentials;

namespace Ralvavik.Belnetix.Services.Device
{
    public class DeviceService : IDeviceService, ISingletonDependency
    {
        private readonly IDeviceAppService _deviceAppService;
        private readonly IDataStorageService _dataStorageService;

        public DeviceService(IDeviceAppService deviceAppService, IDataStorageService dataStorageService)
        {
            _deviceAppService = deviceAppService;
            _dataStorageService = dataStorageService;
        }

        /// <summary>
        /// Throwing when no id is stored sends that case to the crash log instead of the server.
        /// </summary>
        public async Task UpdateDeviceInfo()
        {
            try
            {
                var deviceId = _dataStorageService.RetrieveDeviceId();
                if (!deviceId.HasValue)
                {
                    throw new Exception($"{nameof(UpdateDeviceInfo)}: Could not retrieve Device Id");
                }

                var input = new UpdateDeviceInputDto()
                {
                    AppVersion = VersionTracking.CurrentVersion,
                    Version = DeviceInfo.VersionString,
                    DeviceId = _dataStorageService.RetrieveDeviceId()
                };

                await WebRequestExecuter.Execute(async () => await _deviceAppService.UpdateDeviceInfo(input));
            }
            catch (Exception ex)
            {
                LogCrashAppCenter(ex);
            }
        }

        /// <summary>
        /// The stored device id is sent without a check, so it may have no value here, and the push
        /// handle is left empty.
        /// </summary>
        public async Task RegisterOnlyDevice()
        {
            try
            {
                var input = new RegisterOnlyDeviceInputDto()
                {
                    NotificationPlatform = GetPlatform(),
                    AppVersion = VersionTracking.CurrentVersion,
                    Version = DeviceInfo.VersionString,
                    Manufacturer = DeviceInfo.Manufacturer,
                    Model = DeviceInfo.Model,
                    DeviceId = _dataStorageService.RetrieveDeviceId(),
                    DeviceHandle = ""
                };
                await WebRequestExecuter.Execute(async () => await _deviceAppService.RegisterOnlyDevice(input),
                    async (deviceId) =>
                    {
                        // The returned id is stored only when it has a value and differs from the
                        // one sent. Example: no id is sent and 42 comes back, so 42 is stored; 42
                        // is sent and 42 comes back, so nothing is written.
                        if (deviceId.HasValue && deviceId != input.DeviceId)
                        {
                            await _dataStorageService.StoreDeviceId(deviceId);
                        }
                    });
            }
            catch (Exception ex)
            {
                LogCrashAppCenter(ex);
            }
        }

        public async Task UpdateDeviceToken(string token)
        {
            try
            {
                var deviceId = _dataStorageService.RetrieveDeviceId();
                if (!deviceId.HasValue)
                {
                    throw new Exception($"{nameof(UpdateDeviceToken)}: Could not retrieve Device Id");
                }

                var input = new UpdateDeviceTokenInputDto()
                {
                    DeviceId = deviceId.Value,
                    NotificationPlatform = GetPlatform(),
                    NewTokenValue = token
                };

                await WebRequestExecuter.Execute(async () => await _deviceAppService.UpdateDeviceToken(input));
            }
            catch (Exception ex)
            {
                LogCrashAppCenter(ex);
            }
        }

        /// <summary>
        /// Sends only the stored device id; no user value is passed from here.
        /// </summary>
        public async Task RegisterUserToDevice()
        {
            try
            {
                var deviceId = _dataStorageService.RetrieveDeviceId();
                if (!deviceId.HasValue)
                {
                    throw new Exception($"{nameof(RegisterUserToDevice)}: Could not retrieve Device Id");
                }

                await WebRequestExecuter.Execute(async () => await _deviceAppService.RegisterUserToDevice(deviceId.Value));
            }
            catch (Exception ex)
            {
                LogCrashAppCenter(ex);
            }
        }

        /// <summary>
        /// Returns the server's answer. It returns false when no device id is stored, when the
        /// request throws, or when the callback does not run.
        /// </summary>
        public async Task<bool> UnregisterDevice(long userId)
        {
            bool output = false;
            try
            {
                var deviceId = _dataStorageService.RetrieveDeviceId();
                if (!deviceId.HasValue)
                {
                    throw new Exception($"{nameof(UnregisterDevice)}: Could not retrieve Device Id");
                }

                var input = new DeviceInput()
                {
                    DeviceId = deviceId,
                    UserId = userId
                };

                await WebRequestExecuter.Execute(async () => await _deviceAppService.UnregisterDevice(input), result =>
                {
                    output = result;
                    return Task.CompletedTask;
                });
            }
            catch (Exception ex)
            {
                LogCrashAppCenter(ex);
            }
            return output;
        }

        /// <summary>
        /// iOS maps to APNS and every other platform, Android included, maps to FCM, passed as an
        /// int.
        /// </summary>
        private static int GetPlatform()
        {
            return DeviceInfo.Platform == DevicePlatform.iOS ? (int)NotificationPlatform.APNS : (int)NotificationPlatform.FCM;
        }

        /// <summary>
        /// Failures of the report itself are swallowed, because this runs inside the other methods'
        /// catch blocks and must not throw out of them.
        /// </summary>
        private void LogCrashAppCenter(Exception ex)
        {
            try
            {
                var crashDict = new Dictionary<string, string>
                {
                    { "AppVersion", VersionTracking.CurrentVersion },
                    { "DeviceId", $"{_dataStorageService.RetrieveDeviceId()}" }
                };
                Crashes.TrackError(ex, crashDict);
            }
            catch (Exception)
            {
            }
        }
    }
}
