/*
 * Drives a multi-step login screen through four visibility flags: startup, second (parent or staff
 * choice), tenancy and login. Each navigation method sets one flag true and the others false, and
 * GoBack walks the steps in reverse. User name and password have no fields of their own; they live
 * in the account service's authenticate model, which its LoginUserAsync then uses. Checking a
 * tenancy first switches the application context to host, and it switches to the tenant only when
 * the server reports the tenancy as available.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Castle.Core.Internal;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Authorization.Accounts;
using Ralvavik.Belnetix.Authorization.Accounts.Dto;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.SchoolSettings;
using Ralvavik.Belnetix.Services.Account;
using Ralvavik.Belnetix.Views;
using Ralvavik.Belnetix.ViewModels.Base;
using Xamarin.Essentials;
using Ralvavik.Belnetix.Views.Organizations;
using Acr.UserDialogs;
using System;

namespace Ralvavik.Belnetix.ViewModels
{
	public class LoginViewModel : XamarinViewModel
	{
		/// <summary>
		/// Backing fields for the commands below, each filled on first access.
		/// </summary>
		ICommand _loginUserCommand;
		ICommand _mooLoginUserCommand;
		ICommand _forgotPasswordCommand;
		ICommand _forgotSchoolCodeCommand;
		ICommand _registerDialogCommand;
		ICommand _goToParentLoginViewCommand;
		ICommand _goToStaffLoginViewCommand;
		ICommand _goToTenancyViewCommand;
		ICommand _goToLoginViewCommand;
		ICommand _backButtonClickCommand;
		string _tenancyName;
		/// <summary>
		/// The startup view is the only one visible when the view model is created.
		/// </summary>
		bool _isStartupViewVisible = true;
		bool _isSecondViewVisible;
		bool _isTenancyViewVisible;
		bool _isLoginViewVisible;
		bool _isParent;
		bool _isAutoLoggingIn;
		bool _loginWithMooActive;
		/// <summary>
		/// Set only inside the success callback of the setting request, so a failed fetch is tried
		/// again on the next visit to the tenancy view.
		/// </summary>
		bool _loginWithMooRetrieved;
		string _tenantName;
		readonly IAccountAppService _accountAppService;
		readonly IApplicationContext _applicationContext;
		readonly IAccountService _accountService;
		readonly IOAuthService _oAuthService;
		readonly ICustomerSettingsAppService _customerSettingsAppService;

		public LoginViewModel(IAccountAppService accountAppService,
			IApplicationContext applicationContext,
			IAccountService accountService,
			IOAuthService oAuthService,
			ICustomerSettingsAppService customerSettingsAppService)
		{
			_accountAppService = accountAppService;
			_applicationContext = applicationContext;
			_accountService = accountService;
			_oAuthService = oAuthService;
			_customerSettingsAppService = customerSettingsAppService;
		}

		/// <summary>
		/// Each command property builds its AsyncCommandWithErrorTracking once and returns that
		/// same instance on every later get.
		/// </summary>
		public ICommand LoginUserCommand => _loginUserCommand ?? (_loginUserCommand = new AsyncCommandWithErrorTracking(LoginUserAsync));
		public ICommand MooLoginUserCommand => _mooLoginUserCommand ?? (_mooLoginUserCommand = new AsyncCommandWithErrorTracking(MooLoginUserAsync));
		public ICommand ForgotPasswordCommand => _forgotPasswordCommand ?? (_forgotPasswordCommand = new AsyncCommandWithErrorTracking(ForgotPasswordAsync));
		public ICommand ForgotSchoolCodeCommand => _forgotSchoolCodeCommand ?? (_forgotSchoolCodeCommand =new AsyncCommandWithErrorTracking(ForgotSchoolCodeAsync));
		public ICommand RegisterDialogCommand=> _registerDialogCommand ?? (_registerDialogCommand = new AsyncCommandWithErrorTracking(RegisterDialog));
		public ICommand GoToParentLoginViewCommand=> _goToParentLoginViewCommand ?? (_goToParentLoginViewCommand = new AsyncCommandWithErrorTracking(GoToParentLoginView));
		public ICommand GoToStaffLoginViewCommand => _goToStaffLoginViewCommand ?? (_goToStaffLoginViewCommand = new AsyncCommandWithErrorTracking(GoToStaffLoginView));
		public ICommand GoToTenancyViewCommand => _goToTenancyViewCommand ?? (_goToTenancyViewCommand = new AsyncCommandWithErrorTracking(GoToTenancyView));
		public ICommand GoToLoginViewCommand => _goToLoginViewCommand ?? (_goToLoginViewCommand = new AsyncCommandWithErrorTracking(GoToLoginView));
		public ICommand BackButtonClickCommand => _backButtonClickCommand ?? (_backButtonClickCommand = new AsyncCommandWithErrorTracking(GoBack));

		public string TenancyName
		{
			get => _tenancyName;
			// IsValidTenancyName is computed from TenancyName, so a change notification for it is
			// raised along with the name change.
			set => SetProperty(ref _tenancyName, value, () => RaisePropertyChanged(() => IsValidTenancyName));
		}

		public string UserName
		{
			// Reads and writes go straight to the shared authenticate model, so the text typed
			// here is what the later login call uses.
			get => _accountService.AbpAuthenticateModel.UserNameOrEmailAddress;
			set
			{
				_accountService.AbpAuthenticateModel.UserNameOrEmailAddress = value;
				RaisePropertyChanged(() => UserName);
				// IsLoginEnabled depends on this value and has no setter, so it is notified by
				// hand.
				RaisePropertyChanged(() => IsLoginEnabled);
			}
		}

		public string Password
		{
			get => _accountService.AbpAuthenticateModel.Password;
			set
			{
				_accountService.AbpAuthenticateModel.Password = value;
				RaisePropertyChanged(() => Password);
				RaisePropertyChanged(() => IsLoginEnabled);
			}
		}

		/// <summary>
		/// Castle's IsNullOrEmpty extension: null or "" is invalid, but
		/// whitespace-only passes, unlike the checks in IsLoginEnabled.
		/// </summary>
		public bool IsValidTenancyName => !TenancyName.IsNullOrEmpty();

		/// <summary>
		/// Whitespace counts as empty here: a password of "  " keeps login disabled.
		/// </summary>
		public bool IsLoginEnabled => !string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrWhiteSpace(Password);

		public bool IsStartupViewVisible
		{
			get => _isStartupViewVisible;
			set => SetProperty(ref _isStartupViewVisible, value);
		}

		public bool IsSecondViewVisible
		{
			get => _isSecondViewVisible;
			set => SetProperty(ref _isSecondViewVisible, value);
		}

		public bool IsTenancyViewVisible
		{
			get => _isTenancyViewVisible;
			set => SetProperty(ref _isTenancyViewVisible, value);
		}

		public bool IsLoginViewVisible
		{
			get => _isLoginViewVisible;
			set => SetProperty(ref _isLoginViewVisible, value);
		}

		public bool IsParent
		{
			get => _isParent;
			set => SetProperty(ref _isParent, value);
		}

		public bool IsAutoLoggingIn
		{
			get => _isAutoLoggingIn;
			set => SetProperty(ref _isAutoLoggingIn, value);
		}

		public bool LoginWithMooActive
		{
			get => _loginWithMooActive;
			set => SetProperty(ref _loginWithMooActive, value);
		}

		public string TenantName
		{
			get => _tenantName;
			set => SetProperty(ref _tenantName, value);
		}

		/// <summary>
		/// Registers the page through PageAdded and completes synchronously; navigationData is
		/// ignored.
		/// </summary>
		public override Task InitializeAsync(object navigationData)
		{
			PageAdded();
			return Task.CompletedTask;
		}
		/// <summary>
		/// The forgot-password modal receives the current TenancyName as its data, while the
		/// school-code modal receives null.
		/// </summary>
		Task ForgotPasswordAsync() => ModalService.ShowModalAsync<ForgotPasswordView>(TenancyName);
		Task ForgotSchoolCodeAsync() => ModalService.ShowModalAsync<ForgotSchoolCodeView>(null);
		Task RegisterAsync() => NavigationService.SetMainPage<RegisterView>(null, false);
		Task OpenCreateUser() => NavigationService.SetMainPage<OrganizationsCreateUserView>(null, false);

		Task GoToParentLoginView()
		{
			// The parent and staff paths reach the same second view and differ only in IsParent.
			// That flag later decides the register target and whether the Moo setting is fetched.
			IsSecondViewVisible = IsParent = true;
			IsTenancyViewVisible = IsLoginViewVisible = IsStartupViewVisible = false;
			return Task.CompletedTask;
		}

		Task GoToStaffLoginView()
		{
			IsTenancyViewVisible = IsLoginViewVisible = IsStartupViewVisible = false;
			IsParent = false;
			IsSecondViewVisible = true;
			return Task.CompletedTask;
		}

		async Task GoToTenancyView()
		{
			// Only the staff path fetches the Moo login setting, and only until one fetch has
			// succeeded.
			if (!IsParent && !_loginWithMooRetrieved)
			{
				await WebRequestExecuter.Execute(
					() => _customerSettingsAppService.GetLoginWithMooActiveSetting(),
					result =>
				{
					LoginWithMooActive = result;
					_loginWithMooRetrieved = true;
					return Task.CompletedTask;
				}, null, null, false);
			}
			// The view changes only after the awaited fetch has finished, whether it ran or was
			// skipped.
			IsTenancyViewVisible = true;
			IsSecondViewVisible = IsLoginViewVisible = false;
			IsStartupViewVisible = false;
		}

		Task GoToLoginView()
		{
			// The context is reset to host first, so a tenancy name that turns out inactive or
			// unknown leaves host set rather than an earlier tenant.
			_applicationContext.SetAsHost();
			return SetBusyAsync(() => WebRequestExecuter.Execute(
				async () => await _accountAppService.IsTenantAvailable(new IsTenantAvailableInput
				{
					TenancyName = TenancyName
				}),
				IsTenantAvailableExecuted));
		}

		Task GoBack()
		{
			// Back steps go login → tenancy → second → startup. When the startup view is already
			// showing, nothing changes.
			if (IsLoginViewVisible)
			{
				IsTenancyViewVisible = true;
				IsStartupViewVisible = IsSecondViewVisible = IsLoginViewVisible = false;
			}
			else if (IsTenancyViewVisible)
			{
				IsSecondViewVisible = true;
				IsStartupViewVisible = IsTenancyViewVisible = IsLoginViewVisible = false;
			}
			else if (IsSecondViewVisible)
			{
				IsStartupViewVisible = true;
				IsSecondViewVisible = IsTenancyViewVisible = IsLoginViewVisible = false;
			}
			return Task.CompletedTask;
		}

		Task LoginUserAsync()
		{
			return SetBusyAsync(() => WebRequestExecuter.Execute(async () =>
			{
				// No credentials are passed because the UserName and Password setters have already
				// written them into the account service's model.
				await _accountService.LoginUserAsync(false, true);
			}));
		}

		Task MooLoginUserAsync()
		{
			return _oAuthService.LoginWithMoo();
		}

		async Task IsTenantAvailableExecuted(IsTenantAvailableOutput result)
		{
			// TenantName is set for every result state, before the switch decides what to show.
			TenantName = result.Name;
			switch (result.State)
			{
				case TenantAvailabilityState.Available:
					// Assumes TenantId has a value when the state is Available, and only this case
					// moves to the login view.
					_applicationContext.SetAsTenant(TenancyName, result.TenantId.Value);
					IsLoginViewVisible = true;
					IsSecondViewVisible = IsTenancyViewVisible = false;
					IsStartupViewVisible = false;
					break;
				case TenantAvailabilityState.InActive:
					// Hides any loading dialog before the alert so the message is not covered.
					UserDialogs.Instance.HideLoading();
					await UserDialogs.Instance.AlertAsync(L.Localize("TenantIsNotActive", TenancyName));
					break;
				case TenantAvailabilityState.NotFound:
					UserDialogs.Instance.HideLoading();
					// A dot in the name selects a different message: "north.school" gets the
					// OldSchoolWappsAccount text, while "north" gets the plain not-found text.
					if (TenancyName.Contains("."))
					{
						await UserDialogs.Instance.AlertAsync(L.Localize("ThereIsNoTenantDefinedWithNameMaybeItIsAOldSchoolWappsAccount", TenancyName));
					}
					else
					{
						await UserDialogs.Instance.AlertAsync(L.Localize("ThereIsNoTenantDefinedWithName", TenancyName));
					}
					break;
				// Any state other than the three handled ones throws.
				default: throw new System.ArgumentOutOfRangeException();
			}
		}

		Task RegisterDialog()
		{
			// Parents go to RegisterView; staff go to OrganizationsCreateUserView. Both replace
			// the main page instead of opening a modal.
			if (IsParent)
			{
				return RegisterAsync();
			}

			return OpenCreateUser();
		}
	}
}
