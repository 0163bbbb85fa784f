using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Abp.Dependency;
using Acr.UserDialogs;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Helpers;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.PlusAccount;
using Ralvavik.Belnetix.PlusAccount.Dto;
using Ralvavik.Belnetix.Validations;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views.Timeline;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.ViewModels.PlusAccount
{
    /// <summary>
    /// Buys or restores a Plus subscription from a modal and activates it on the server.
    /// </summary>
    public class MyPlusAccountModalViewModel : XamarinViewModel
    {
        private readonly IPlusAccountAppService _plusAccountAppService;

        private ICommand _goBackCommand;
        /// <summary>
        /// Both commands are created on first access and cached; BackCommand just closes the modal.
        /// </summary>
        public ICommand BackCommand => _goBackCommand ?? (_goBackCommand = new AsyncCommandWithErrorTracking(GoBack));

        private ICommand _sendActivatePlusAccountCommand;
        public ICommand SendActivatePlusAccountCommand => _sendActivatePlusAccountCommand ?? (_sendActivatePlusAccountCommand = new AsyncCommandWithErrorTracking(ActivatePlusAccount));

        public MyPlusAccountModalViewModel(IPlusAccountAppService plusAccountAppService)
        {
            _plusAccountAppService = plusAccountAppService;
        }

        public async Task ActivatePlusAccount()
        {
            await SetBusyAsync(async () =>
            {
                // An existing active purchase is reused instead of buying again, so a returning
                // subscriber is not charged twice.
                var activePlusPurchase = await PurchaseHelper.GetActivePlusPurchase();

                if (activePlusPurchase == null)
                {
                    var purchase = await PurchaseHelper.PurchaseProduct();

                    // A null purchase, whether cancelled or failed, only shows a generic alert and
                    // activates nothing.
                    if (purchase != null)
                    {
                        // The store transaction date is sent as the subscription start, then the
                        // purchase is acknowledged after the activation request.
                        await ExecuteActivatePlusAccount(L.Localize("PlusAccountActivatedSuccessfully"), purchase.TransactionDateUtc);

                        await PurchaseHelper.AcknowledgePurchaseAsync(purchase.PurchaseToken);
                    }
                    else
                    {
                        await UserDialogs.Instance.AlertAsync(L.Localize("SomethingWentWrong"));
                    }
                }
                else
                {
                    // For an already owned subscription, activation uses that purchase's original
                    // transaction date and a different success message.
                    await ExecuteActivatePlusAccount(L.Localize("PlusAccountAlreadyOwned"), activePlusPurchase.TransactionDateUtc);
                }
            });
        }

        /// <summary>
        /// On a successful server call this shows the given message, switches the detail page to
        /// the timeline and closes this modal, in that order.
        /// </summary>
        private Task ExecuteActivatePlusAccount(string alertMessage, DateTime subscriptionStartDateTime)
        {
            return WebRequestExecuter.Execute(() => _plusAccountAppService.ActivatePlusAccount(new PlusAccountActivateDto
            {
                SubscriptionStartDateTime = subscriptionStartDateTime
            }),
                async () =>
            {
                await UserDialogs.Instance.AlertAsync(alertMessage);

                await NavigationService.SetDetailPageAsync(typeof(TimelineView), null, false);
                await ModalService.CloseModalAsync();
            });
        }

        private Task GoBack() => ModalService.CloseModalAsync();
    }
}
