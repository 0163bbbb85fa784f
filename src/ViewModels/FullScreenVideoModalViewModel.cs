/*
 * Runs a full-screen video modal. InitializeAsync takes the video URL as navigation data. The
 * CurrentState setter receives the player's state changes and, for each new state, shows or hides
 * a loading overlay. Going back closes the modal and then hides the overlay.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Localization;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;

namespace Ralvavik.Belnetix.ViewModels
{
    public class FullScreenVideoModalViewModel : Base.XamarinViewModel
    {
        private ICommand _backCommand;

        private string _videoUrl;
        private MediaElementState _currentState;

        public ICommand BackCommand => _backCommand ?? (_backCommand = new AsyncCommandWithErrorTracking(GoBack));

        public string VideoUrl
        {
            get => _videoUrl;
            set => SetProperty(ref _videoUrl, value);
        }

        public MediaElementState CurrentState
        {
            get => _currentState;
            set
            {
                // The overlay is decided before the new state is stored, so inside this switch
                // CurrentState still holds the previous state.
                switch (value)
                {
                    case MediaElementState.Closed:
                    case MediaElementState.Opening:
                        UserDialogs.Instance.ShowLoading(L.Localize("LoadWithThreeDot"), MaskType.Gradient);
                        break;
                    case MediaElementState.Buffering:
                        UserDialogs.Instance.ShowLoading(L.Localize("Buffering"), MaskType.Gradient);
                        break;
                    case MediaElementState.Stopped: // When video first opens, state is Closed, press play and state stopped
                        // Stopped after Closed or Stopped keeps the loader up, while the video
                        // starts. Stopped after Playing or Paused hides it.
                        if (CurrentState == MediaElementState.Stopped || CurrentState == MediaElementState.Closed)
                        {
                            UserDialogs.Instance.ShowLoading(L.Localize("LoadWithThreeDot"), MaskType.Gradient);
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                        }

                        break;
                    case MediaElementState.Playing:
                        UserDialogs.Instance.HideLoading();
                        break;
                    case MediaElementState.Paused:
                        UserDialogs.Instance.HideLoading();
                        break;
                    default:
                        UserDialogs.Instance.HideLoading();
                        break;
                }
                _currentState = value;
                RaisePropertyChanged(() => CurrentState);
            }
        }

        public override Task InitializeAsync(object navigationData)
        {
            // The navigation data must be a string URL, or the cast throws.
            VideoUrl = (string) navigationData;
            return Task.CompletedTask;
        }

        private async Task GoBack()
        {
            await ModalService.CloseModalAsync();
            
            // Hidden after the modal closes, so an overlay still shown from an Opening or
            // Buffering state is cleared.
            UserDialogs.Instance.HideLoading();
        }
    }
}
