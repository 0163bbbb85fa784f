/*
 * Links the signed-in carer to a child or a group with an activation code. The entered code is
 * stored in upper case and sets ActivationCodePresent. The next command sends the code to the
 * carer-link service, and the result's success flag and error message drive the error display.
 * Registration info and the menu are refreshed after every response, whether the link succeeded or
 * not. On success an analytics event is tracked, the modal closes, and the detail page changes to
 * the groups list or the children view, depending on what was linked.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.CarerLink;
using Ralvavik.Belnetix.CarerLink.Dto;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Services.Account;
using Ralvavik.Belnetix.Services.Mixpanel;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views;
using Ralvavik.Belnetix.Views.MyGroups;
using Xamarin.Essentials;

namespace Ralvavik.Belnetix.ViewModels
{
    public class LinkChildViewModel : XamarinViewModel
    {
        private ICommand _nextCommand;
        private ICommand _cancelCommand;

        private bool _activationCodePresent;
        private string _activationCode;

        private bool _isValid = true;
        private string _errorMessage;
        private readonly ICarerLinkAppService _carerLinkAppService;
        private readonly IApplicationContext _applicationContext;
        private readonly IMixpanelService _mixpanelService;
        private readonly IAccountService _accountService;

        public ICommand NextCommand => _nextCommand ?? (_nextCommand = new AsyncHttpRequestCommand(LinkCarerAsync));
        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new AsyncHttpRequestCommand(Cancel));

        public bool IsValid
        {
            get => _isValid;
            set => SetProperty(ref _isValid, value);
        }

        public bool ActivationCodePresent
        {
            get => _activationCodePresent;
            set => SetProperty(ref _activationCodePresent, value);
        }

        public string ActivationCode
        {
            get => _activationCode;
            // Stores an upper-case copy, so "g12ab" is sent as "G12AB" and the prefix checks below
            // match. The present flag is computed from the value as it was entered.
            set => SetProperty(ref _activationCode, value.ToUpper(), () => { ActivationCodePresent = !string.IsNullOrEmpty(value); });
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public LinkChildViewModel(ICarerLinkAppService carerLinkAppService, IApplicationContext applicationContext, IMixpanelService mixpanelService, IAccountService accountService)
        {
            _carerLinkAppService = carerLinkAppService;
            _applicationContext = applicationContext;
            _mixpanelService = mixpanelService;
            _accountService = accountService;
        }

        public override Task InitializeAsync(object navigationData)
        {
            // Cleared on each initialization, so the modal opens with the code marked as not
            // present.
            ActivationCodePresent = false;
            return Task.CompletedTask;
        }

        private Task Cancel()
        {
            return ModalService.CloseModalAsync();
        }

        private Task LinkCarerAsync()
        {
            // The success handler reads the code from this captured input, not from the property,
            // which the user could change while the request runs.
            var input = new LinkCarerDto
            {
                CarerCode = ActivationCode
            };

            return WebRequestExecuter.Execute(() => _carerLinkAppService.LinkCarerToChildOrGroup(input),
                async (result) =>
                {
                    // Set before the refresh calls, so a failure's message can show even when no
                    // navigation follows.
                    IsValid = result.Success;
                    ErrorMessage = result.ErrorMessage;

                    // Runs for failed links too, so registration info and the menu are refreshed
                    // after every response.
                    await UserConfigurationManager.UpdateUserRegistrationInfo();
                    _accountService.MenuChanged();

                    if (IsValid)
                    {
                        // The tracking call is not awaited, so closing and navigation do not wait
                        // for it. A "G" prefix marks a group code and "K" a group-carer code; for
                        // example, "G12AB" gives IsGroup true and IsGroupCarer false.
                        _mixpanelService.TrackAsync("Joined group", _applicationContext.LoginInfo.User.Id, 
                            new
                            {
                                Source = "Carer",
                                DonwloadDate = DateTime.Now.ToString(),
                                IsGroup = input.CarerCode.StartsWith("G"),
                                IsGroupCarer = input.CarerCode.StartsWith("K")
                            });
                        
                        // The modal closes before the detail page changes.
                        await ModalService.CloseModalAsync();

                        // The server result, not the code prefix, decides whether the user lands
                        // on the groups list or the children view.
                        if (result.LinkedToGroup)
                        {
                            await NavigationService.SetDetailPageAsync(typeof(MyGroupsListView));
                        }
                        else
                        {
                            await NavigationService.SetDetailPageAsync(typeof(MyChildrenView));
                        }
                    }
                });
        }
    }
}
