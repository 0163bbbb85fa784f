/*
 * View model for a page that creates, edits or deletes one link. InitializeAsync reads the
 * navigation parameter as a link id. A positive id switches on edit mode and loads that link into
 * LinksCreateOrUpdateModel, which the page binds to. CreateLink validates that model and sends it
 * to the links service to create or update. DeleteLink asks for confirmation and then removes the
 * link by the model's Id. Each successful save or delete shows a toast and returns to LinksView,
 * and every server call runs inside SetBusyAsync through WebRequestExecuter.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Abp.Application.Services.Dto;
using Acr.UserDialogs;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Links;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Models.Links;
using Ralvavik.Belnetix.UI;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Validations;

namespace Ralvavik.Belnetix.ViewModels.Links
{
	public class LinksCreateOrUpdateViewModel : XamarinViewModel
	{
		private readonly ILinksAppService _linksAppService;

		private ICommand _deleteLinkCommand;

		/// <summary>
		/// Both commands are built on first access and cached in their fields, so the page always
		/// binds to the same instance.
		/// </summary>
		public ICommand DeleteLinkCommand => _deleteLinkCommand ??= new AsyncHttpRequestCommand(DeleteLink);

		private ICommand _createLinkCommand;

		public ICommand CreateLinkCommand => _createLinkCommand ??= new AsyncHttpRequestCommand(CreateLink);

		private bool _isEdit;

		public bool IsEdit
		{
			get => _isEdit;
			set => SetProperty(ref _isEdit, value);
		}

		private LinksCreateOrUpdateModel _linksCreateOrUpdateModel = new LinksCreateOrUpdateModel();

		public LinksCreateOrUpdateModel LinksCreateOrUpdateModel
		{
			get => _linksCreateOrUpdateModel;
			set => SetProperty(ref _linksCreateOrUpdateModel, value);
		}

		/// <summary>
		/// The title is chosen from IsEdit: "EditLink" when editing, otherwise "CreateLink".
		/// </summary>
		public string Title => IsEdit ? L.Localize("EditLink") : L.Localize("CreateLink");

		public LinksCreateOrUpdateViewModel(ILinksAppService linksAppService)
		{
			_linksAppService = linksAppService;
		}

		public override Task InitializeAsync(object linkId)
		{
			PageAdded();

			return SetBusyAsync(() =>
			{
				// A null parameter becomes a null id, which means a new link.
				var id = (long?) linkId;

				// The pattern is false for null, 0 and negative ids. For example, null gives
				// create mode, while 5 gives edit mode and loads link 5.
				IsEdit = id is > 0;

				if (!IsEdit) return Task.CompletedTask;

				return WebRequestExecuter.Execute(() => _linksAppService.GetLinkForEdit(id.Value),
					(result) =>
					{
						// The loaded DTO is mapped into a new model object, replacing the empty
						// one created with the field.
						LinksCreateOrUpdateModel = ObjectMapper.Map<LinksCreateOrUpdateModel>(result);
						return Task.CompletedTask;
					});
			});
		}

		public override void PageAdded()
		{
			base.PageAdded();
			NavigationService.ViewModels.Add(this);
		}

		private Task CreateLink()
		{
			// An invalid model ends here with no request sent; Validate has already shown the
			// warning.
			if (!Validate(LinksCreateOrUpdateModel)) return Task.CompletedTask;

			return SetBusyAsync(() =>
			{
				return WebRequestExecuter.Execute
				(
					() => _linksAppService.CreateOrUpdateLink(LinksCreateOrUpdateModel),
					() =>
					{
						UserDialogs.Instance.Toast(IsEdit ? L.Localize("LinkEditSuccessfully") : L.Localize("LinkAddedSuccessfully"));

						return NavigationService.SetDetailPageAsync(typeof(Belnetix.Views.Links.LinksView));
					},
					null,
					null,
					true
				);
			});
		}

		private static bool Validate(object input)
		{
			var validationResult = DataAnnotationsValidator.Validate(input);
			if (!validationResult.IsValid)
			{
				// All data-annotation errors are shown together in one warning, translated through
				// the remote translation source.
				UserDialogHelper.Warn(validationResult.ConsolidatedMessage, LocalizationSource.RemoteTranslation);
				return false;
			}
			return true;
		}

		private async Task DeleteLink()
		{
			bool confirmed = await UserDialogs.Instance.ConfirmAsync(L.Localize("ConfirmRemoveLink"), L.Localize("AreYouSure"), L.Localize("Ok"),
				L.Localize("Cancel"));
			if (!confirmed)
			{
				return;
			}

			// The delete request is sent only after the user confirms.
			await SetBusyAsync(() =>
			{
				return WebRequestExecuter.Execute
				(
					() => _linksAppService.DeleteLink(new EntityDto<long>(LinksCreateOrUpdateModel.Id.GetValueOrDefault())),
					() =>
					{
						UserDialogs.Instance.Toast(L.Localize("LinkDeleteSuccessfully"));
						return NavigationService.SetDetailPageAsync(typeof(Belnetix.Views.Links.LinksView));
					},
					null,
					null,
					true
				);
			});
		}
	}
}
