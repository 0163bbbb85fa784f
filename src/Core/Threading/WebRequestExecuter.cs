using System;
using System.Threading.Tasks;
using Abp.Authorization;
using Abp.UI;
using Acr.UserDialogs;
using Ralvavik.Belnetix.Core.Dependency;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Services.Account;

namespace Ralvavik.Belnetix.Core.Threading
{
    /// <summary>
    /// Runs a server call and hands its result to the success callback. A failure goes to the fail
    /// callback when there is one; otherwise the user sees the server's message (unless
    /// showErrorsDialogs is false), and a refused session leads back to the login screen. The
    /// final action runs either way; with loading, the loading indicator shows meanwhile.
    /// </summary>
    public static class WebRequestExecuter
    {
        public static async Task Execute<TResult>(
            Func<Task<TResult>> func,
            Func<TResult, Task> successCallback = null,
            Func<Exception, Task> failCallback = null,
            Action finallyAction = null,
            bool throwExceptions = false,
            bool showErrorsDialogs = true,
            bool loading = false)
        {
            if (loading)
            {
                UserDialogs.Instance.ShowLoading(L.Localize("LoadWithThreeDot"));
            }

            try
            {
                var result = await func();
                if (successCallback != null)
                {
                    await successCallback(result);
                }
            }
            catch (Exception exception)
            {
                await HandleException(exception, failCallback, showErrorsDialogs);
                if (throwExceptions)
                {
                    throw;
                }
            }
            finally
            {
                if (loading)
                {
                    UserDialogs.Instance.HideLoading();
                }

                finallyAction?.Invoke();
            }
        }

        public static async Task Execute(
            Func<Task> func,
            Func<Task> successCallback = null,
            Func<Exception, Task> failCallback = null,
            Action finallyAction = null,
            bool throwExceptions = false,
            bool showErrorsDialogs = true,
            bool loading = false)
        {
            await Execute(async () =>
            {
                await func();
                return true;
            }, successCallback == null ? (Func<bool, Task>)null : _ => successCallback(), failCallback, finallyAction, throwExceptions, showErrorsDialogs, loading);
        }

        private static async Task HandleException(Exception exception, Func<Exception, Task> failCallback, bool showErrorsDialogs)
        {
            if (failCallback != null)
            {
                await failCallback(exception);
                return;
            }

            UserDialogs.Instance.HideLoading();
            switch (exception)
            {
                case AbpAuthorizationException _:
                    await DependencyResolver.Resolve<IAccountService>().HandleSessionTimeoutAsync();
                    break;
                case Exception _ when !showErrorsDialogs:
                    break;
                case UserFriendlyException friendlyException:
                    await UserDialogs.Instance.AlertAsync(friendlyException.Details ?? friendlyException.Message, friendlyException.Details == null ? L.Localize("Error") : friendlyException.Message);
                    break;
                default:
                    await UserDialogs.Instance.AlertAsync(exception.Message, L.Localize("Error"));
                    break;
            }
        }
    }
}
