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
    /// Runs a server call and hands its result to the success callback. On a failure the user sees
    /// the server's message (unless showErrorsDialogs is false) and the fail callback runs; a
    /// refused session leads back to the login screen. The final action runs either way; with
    /// loading, the loading indicator shows meanwhile.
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
                // A failure that goes on to a caller with its own fail callback is shown there.
                await HandleException(exception, failCallback, showErrorsDialogs && !(throwExceptions && failCallback != null));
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
            UserDialogs.Instance.HideLoading();
            if (exception is AbpAuthorizationException && failCallback == null)
            {
                await DependencyResolver.Resolve<IAccountService>().HandleSessionTimeoutAsync();
                return;
            }

            if (showErrorsDialogs)
            {
                var friendlyException = exception as UserFriendlyException;
                await UserDialogs.Instance.AlertAsync(friendlyException?.Details ?? exception.Message,
                    friendlyException?.Details != null ? friendlyException.Message : L.Localize("Error"));
            }

            if (failCallback != null)
            {
                await failCallback(exception);
            }
        }
    }
}
