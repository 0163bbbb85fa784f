/*
 * Backs a modal that sums up the responses to a post's sign-up requests and lets the user email a
 * respondent. InitializeAsync turns the navigation parameter into a post id and fetches the
 * overview from ITimelineAppService through WebRequestExecuter. The success callback then maps
 * each request and its responses into SignUpRequestModalModel items and appends them to
 * SignUpRequests. SendEmailCommand opens the device mail composer for an address passed in by the
 * view, and CloseCommand dismisses the modal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmHelpers;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Models.Timeline;
using Ralvavik.Belnetix.Timeline;
using Ralvavik.Belnetix.Timeline.Dto;
using Ralvavik.Belnetix.ViewModels.Base;
using Xamarin.Essentials;

namespace Ralvavik.Belnetix.ViewModels.Timeline
{
    public class SignUpResultsViewModel : XamarinViewModel
    {
        private ICommand _sendEmailCommand;
        private ICommand _closeCommand;
        private ObservableRangeCollection<SignUpRequestModalModel> _signUpRequests = new ObservableRangeCollection<SignUpRequestModalModel>();
        private readonly ITimelineAppService _timelineAppService;

        public ICommand SendEmailCommand => _sendEmailCommand ?? (_sendEmailCommand = new AsyncCommandWithErrorTracking<object>(SendEmail));
        public ICommand CloseCommand => _closeCommand ?? (_closeCommand = new AsyncCommandWithErrorTracking(CloseModalAsync));

        public ObservableRangeCollection<SignUpRequestModalModel> SignUpRequests
        {
            get => _signUpRequests;
            set => SetProperty(ref _signUpRequests, value);
        }

        public SignUpResultsViewModel(ITimelineAppService timelineAppService)
        {
            _timelineAppService = timelineAppService;
        }

        public override Task InitializeAsync(object postId)
        {
            // Convert.ToInt64 accepts a boxed long, an int or a numeric string, so "42" becomes
            // 42; null becomes 0, and a non-numeric string throws FormatException.
            var longPostId = Convert.ToInt64(postId);

            return WebRequestExecuter.Execute(
                () => _timelineAppService.GetSignUpRequestsOverview(longPostId),
                result =>
                {
                    // Items are added to the existing collection without clearing it first, so a
                    // second InitializeAsync call on the same instance lists each request twice.
                    foreach (var request in result)
                    {
                        SignUpRequests.Add(new SignUpRequestModalModel
                        {
                            Request = request.Request,
                            IsExpanded = false,
                            Id = request.Id,
                            CountYes = request.CountYes,
                            CountNo = request.CountNo,
                            CountMayBe = request.CountMayBe,
                            SignUpRequests = request.Responses.Select(r => new SignUpRequestResponseModal
                            {
                                Children = r.Children,
                                Choice = r.Choice,
                                Email = r.Email,
                                Parent = r.Parent,
                                PhoneNumber = r.PhoneNumber
                            }).ToList()
                        });
                    }

                    RaisePropertyChanged(() => SignUpRequests);
                    return Task.CompletedTask;
                });
        }

        private Task SendEmail(object email)
        {
            // The command parameter is turned into text with ToString, so a null parameter throws
            // NullReferenceException; the message has one recipient and no subject or body.
            var recipients = new List<string>{email.ToString()};
            var mail = new EmailMessage
            {
                To = recipients
            };
            // Xamarin.Essentials passes the message to the platform mail composer, and the
            // returned task completes once the composer has been shown.
            return Email.ComposeAsync(mail);
        }

        private Task CloseModalAsync()
        {
            return ModalService.CloseModalAsync();
        }
    }
}
