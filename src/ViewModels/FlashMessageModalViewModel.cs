/*
 * Shows a flash message in a modal. InitializeAsync stores the FlashMessageDto passed as
 * navigation data in FlashMessage for binding, and BackCommand closes the modal.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.FlashMessages.Dto;
using Ralvavik.Belnetix.ViewModels.Base;

namespace Ralvavik.Belnetix.ViewModels
{
    public class FlashMessageModalViewModel : XamarinViewModel
    {
        #region Fields
        private ICommand _backCommand;
        private FlashMessageDto _flashMessage;
        #endregion

        #region Access / Mutator methods
        public ICommand BackCommand
        {
            get => _backCommand ??= new AsyncCommandWithErrorTracking(GoBack);
        }

        public FlashMessageDto FlashMessage
        {
            get => _flashMessage;
            set => SetProperty(ref _flashMessage, value);
        }
        #endregion

        #region Methods
        public override Task InitializeAsync(object navigationData)
        {
            // Direct cast: a null argument leaves FlashMessage null, and data of any other type
            // throws InvalidCastException.
            FlashMessage = (FlashMessageDto)navigationData;

            return Task.CompletedTask;
        }

        private Task GoBack()
        {
            return ModalService.CloseModalAsync();
        }
        #endregion
    }
}
