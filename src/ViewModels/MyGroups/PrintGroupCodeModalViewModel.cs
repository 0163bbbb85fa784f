/*
 * Backs a modal that shows a localized explanation containing the user's email address and, on
 * request, asks the server to email a group code letter. InitializeAsync builds that text from the
 * PrintGroupCodeModalDto and keeps its group id. EmailGroupCodeLetterCommand runs the request
 * while the view model is busy, then shows a MailSent toast and closes the modal. GoBackCommand
 * only closes it.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.MyGroups;
using Ralvavik.Belnetix.MyGroups.Dto;
using Ralvavik.Belnetix.ViewModels.Base;

namespace Ralvavik.Belnetix.ViewModels.MyGroups
{
    public class PrintGroupCodeModalViewModel : XamarinViewModel
    {
        public ICommand GoBackCommand => _goBackCommand ?? (_goBackCommand =
                                             new AsyncHttpRequestCommand(GoBack));

        public ICommand EmailGroupCodeLetterCommand => _emailGroupCodeLetterCommand ?? (_emailGroupCodeLetterCommand =
                                                             new AsyncHttpRequestCommand(EmailGroupCodeLetter));

        public string PrintGroupCodePdfExplanation
        {
            get => _printGroupCodePdfExplanation;
            set => SetProperty(ref _printGroupCodePdfExplanation, value);
        }

        public PrintGroupCodeModalViewModel(IMyGroupsDetailAppService myGroupsDetailAppService)
        {
            _myGroupsDetailAppService = myGroupsDetailAppService;
        }

        public override Task InitializeAsync(object input)
        {
            var groupData = (PrintGroupCodeModalDto)input;
            // The email address is passed as the format argument of the localized
            // PrintGroupCodePdfExplanation text.
            PrintGroupCodePdfExplanation = L.Localize("PrintGroupCodePdfExplanation", groupData.UserEmail);
            _groupId = groupData.GroupId;

            return Task.CompletedTask;
        }

        private Task EmailGroupCodeLetter()
        {
            return SetBusyAsync(async () =>
            {
                // The toast and the closing of the modal sit in the callback passed after the
                // request, so they are not reached directly from the request call.
                await WebRequestExecuter.Execute(
                    async () => await _myGroupsDetailAppService.EmailGroupCodeLetterToUser(_groupId),
                    async () =>
                    {
                        UserDialogs.Instance.Toast(L.Localize("MailSent"));
                        // Reuses GoBack, so closing after a sent mail and closing by the back
                        // command go through the same ModalService call.
                        await GoBack();
                    });
            });
        }

        private async Task GoBack()
        {
            await ModalService.CloseModalAsync();
        }

        private string _printGroupCodePdfExplanation;

        private ICommand _goBackCommand;
        private ICommand _emailGroupCodeLetterCommand;

        private readonly IMyGroupsDetailAppService _myGroupsDetailAppService;
        /// <summary>
        /// Set in InitializeAsync and read by EmailGroupCodeLetter; before initialization it is
        /// zero.
        /// </summary>
        private long _groupId;
    }
}
