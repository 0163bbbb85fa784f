/*
 * Adds another saved account: it collects a tenancy name, user name and password, and enables
 * saving only when all three are non-blank. On save it asks the server whether the tenancy is
 * available. It then checks the locally stored users for the same tenancy and user pair. If the
 * account is new, it points the application context at that tenant and copies the credentials into
 * the account service's authenticate model. It then resets the navigation menu and logs in;
 * otherwise it shows a localized warning.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Authorization.Accounts;
using Ralvavik.Belnetix.Authorization.Accounts.Dto;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.DataStorage;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Services.Account;
using Ralvavik.Belnetix.Services.Storage;
using Ralvavik.Belnetix.UI;
using Ralvavik.Belnetix.ViewModels.Base;

namespace Ralvavik.Belnetix.ViewModels
{
	public class LocalAccountViewModel : XamarinViewModel
	{
		ICommand _saveUserCommand;
		string _tenancyName;
		string _userName;
		string _password;
		bool _isAddEnabled;
		readonly IAccountService _accountService;
		readonly IAccountAppService _accountAppService;
		readonly IApplicationContext _applicationContext;
		readonly IDataStorageService _dataStorageService;

		public LocalAccountViewModel(IAccountService accountService,
			IAccountAppService accountAppService,
			IApplicationContext applicationContext,
			IDataStorageService dataStorageService)
		{
			_accountService = accountService;
			_dataStorageService = dataStorageService;
			_accountAppService = accountAppService;
			_applicationContext = applicationContext;
		}

		/// <summary>
		/// Created on first access and reused afterwards, so every binding shares one command
		/// wrapping SaveAccountAsync.
		/// </summary>
		public ICommand SaveUserCommand => _saveUserCommand ?? (_saveUserCommand = new AsyncHttpRequestCommand(SaveAccountAsync));

		public string Title => L.Localize("AddAccount");

		public string TenancyName
		{
			get => _tenancyName;
			// SetLoginButtonEnabled is passed to SetProperty for each of the three inputs, so
			// IsAddEnabled is recomputed as the user types.
			set => SetProperty(ref _tenancyName, value, SetLoginButtonEnabled );
		}

		public string UserName
		{
			get => _userName;
			set => SetProperty(ref _userName, value, SetLoginButtonEnabled );
		}

		public string Password
		{
			get => _password;
			set => SetProperty(ref _password, value, SetLoginButtonEnabled );
		}

		public bool IsAddEnabled
		{
			get => _isAddEnabled;
			set => SetProperty(ref _isAddEnabled, value);
		}

		public void SetLoginButtonEnabled()
		{
			// Whitespace counts as empty: a TenancyName of " " keeps IsAddEnabled false even when
			// both other fields are filled.
			IsAddEnabled = !string.IsNullOrWhiteSpace(UserName)
				&& !string.IsNullOrWhiteSpace(Password)
				&& !string.IsNullOrWhiteSpace(TenancyName);
		}

		Task SaveAccountAsync()
		{
			// Runs the availability request inside the busy wrapper and hands the server's answer
			// to ProgressTenantResult.
			return SetBusyAsync(() => WebRequestExecuter.Execute(
				() => _accountAppService.IsTenantAvailable(new IsTenantAvailableInput { TenancyName = TenancyName }),
				ProgressTenantResult));
		}

		/// <summary>
		/// Only the path where the tenant is available and the pair is not yet saved returns the
		/// login task; both warning paths return an already completed task.
		/// </summary>
		Task ProgressTenantResult(IsTenantAvailableOutput result)
		{
			if (result.State == TenantAvailabilityState.Available)
			{
				if (!CheckIfTenantAndAccountIsAlreadySaved(TenancyName, UserName))
				{
					// Assumes TenantId has a value whenever State is Available. The context and
					// credentials are set before LoginUserAsync, which receives neither as
					// arguments.
					_applicationContext.SetAsTenant(TenancyName, result.TenantId.Value);
					_accountService.AbpAuthenticateModel.UserNameOrEmailAddress = UserName;
					_accountService.AbpAuthenticateModel.Password = Password;
					NavigationService.ResetNavigationMenuItems();
					return _accountService.LoginUserAsync(false, true);
				}
				else
				{
					UserDialogHelper.Warn(L.Localize("AccountAlreadySaved"));
				}
			}
			else
			{
				UserDialogHelper.Warn(L.Localize("SchoolNotAvailable"));
			}

			return Task.CompletedTask;
		}

		/// <summary>
		/// Matches ignore case on both names, so "Demo"/"Alice" matches a stored "demo"/"ALICE".
		/// The same user under a different tenancy does not match, and empty storage gives false.
		/// </summary>
		bool CheckIfTenantAndAccountIsAlreadySaved(string tenantName, string username)
		{
			foreach (var dataStorageUser in _dataStorageService.DataStorageUsers)
			{
				if (string.Equals(dataStorageUser.LoginInfo.User.UserName, username, StringComparison.OrdinalIgnoreCase) &&
					string.Equals(dataStorageUser.LoginInfo.Tenant.TenancyName, tenantName, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}
	}
}
