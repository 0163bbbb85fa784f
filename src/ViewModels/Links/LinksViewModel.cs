/*
 * Backs a page listing links: initialization, run under a busy wrapper, registers the view model
 * with the navigation service, asks the links service whether the user may create or edit links,
 * then loads the links. Both service calls go through WebRequestExecuter, whose callbacks set the
 * bound properties. Tapping a link opens its URL in the device browser and then clears the
 * selection. The create and edit commands both navigate to the same detail page.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Links;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views.Links;
using Xamarin.Essentials;

namespace Ralvavik.Belnetix.ViewModels.Links
{
    public class LinksViewModel : XamarinViewModel
    {
        /// <summary>
        /// Each command is built on first access and cached in its backing field, so later reads
        /// return the same instance.
        /// </summary>
        public ICommand OpenWebsiteCommand => _openWebsiteCommand ?? (_openWebsiteCommand = new AsyncCommandWithErrorTracking(OpenWebsite));
        public ICommand OpenCreateLinkPageCommand => _openCreateLinkPageCommand ?? (_openCreateLinkPageCommand = new AsyncHttpRequestCommand(OpenCreateLinkPage));
        public ICommand OpenEditLinkPageCommand => _openEditLinkPageCommand ?? (_openEditLinkPageCommand = new AsyncCommandWithErrorTracking<LinkOutputDto>(OpenEditLinkPage));

        private ICommand _openWebsiteCommand;
        private ICommand _openCreateLinkPageCommand;
        private ICommand _openEditLinkPageCommand;
        private LinkOutputDto _selectedLink;
        private List<LinkOutputDto> _links;
        private bool _hasLinks;
        private bool _canCreateAndUpdate;
        private readonly ILinksAppService _linksAppService;
        /// <summary>
        /// Unlike the other properties, the setter raises a change notification on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        public LinkOutputDto SelectedLink
        {
            get => _selectedLink;
            set
            {
                _selectedLink = value;
                RaisePropertyChanged(() => SelectedLink);
            }
        }

        public List<LinkOutputDto> Links { get => _links; set => SetProperty(ref _links, value); }
        public bool HasLinks { get => _hasLinks; set => SetProperty(ref _hasLinks, value); }
        public bool CanCreateAndUpdate { get => _canCreateAndUpdate; private set => SetProperty(ref _canCreateAndUpdate, value); }

        public LinksViewModel(ILinksAppService linksAppService)
        {
            _linksAppService = linksAppService;
        }

        public override Task InitializeAsync(object navigationData)
        {
            return SetBusyAsync(async () =>
            {
                PageAdded();

                // The permission check is awaited to completion before the links request starts,
                // so the two calls run one after the other.
                await CheckPermission();

                await WebRequestExecuter.Execute(
                    () => _linksAppService.GetLinks(),
                    result =>
                    {
                        Links = result;

                        // HasLinks comes from the loaded list, e.g. 3 links gives true and an
                        // empty list gives false.
                        HasLinks = Links.Count > 0;

                        return Task.CompletedTask;
                    });
            });
        }

        public override void PageAdded()
        {
            base.PageAdded();

            // Each call appends this instance, so initializing it twice adds it twice.
            NavigationService.ViewModels.Add(this);
        }

        private async Task OpenWebsite()
        {
            if (SelectedLink != null)
            {
                await Browser.OpenAsync(SelectedLink.Url);

                // The selection is cleared only after the browser call finishes; with no
                // selection, the command does nothing.
                SelectedLink = null;
            }
        }

        private Task OpenCreateLinkPage()
        {
            return NavigationService.SetDetailPageAsync(typeof(LinksCreateOrUpdateView));
        }

        private Task OpenEditLinkPage(LinkOutputDto item)
        {
            // Edit passes the link's Id as navigation data, while create passes none.
            return NavigationService.SetDetailPageAsync(typeof(LinksCreateOrUpdateView), item.Id);
        }

        private Task CheckPermission()
        {
            return WebRequestExecuter.Execute(
                () => _linksAppService.CanCreateOrUpdateLink(),
                result =>
                {
                    CanCreateAndUpdate = result;

                    return Task.CompletedTask;
                });
        }
    }
}
