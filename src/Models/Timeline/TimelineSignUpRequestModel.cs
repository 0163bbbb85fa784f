/*
 * Bindable sign-up request of a post, mapped from GetPostSignUpRequestOutputDto and to
 * TimelineCreateOrEditSignUpRequestModel. Each Intermediate property reads and writes an inherited
 * DTO value and raises events for that value's name and for the display values computed from it.
 * The three ChoiceIs flags map codes 1, 2 and 3; a null or any other code sets none of them.
 */
using Abp.AutoMapper;
using Ralvavik.Belnetix.Helpers;
using Ralvavik.Belnetix.Timeline.Dto;
using Abp.Application.Services;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Authorization;
using Xamarin.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Ralvavik.Belnetix.Models.Timeline
{
    [AutoMapFrom(typeof(GetPostSignUpRequestOutputDto))]
    [AutoMapTo(typeof(TimelineCreateOrEditSignUpRequestModel))]
    public class TimelineSignUpRequestModel : GetPostSignUpRequestOutputDto, INotifyPropertyChanged
    {
        public string AmountOfSignUps 
        {
            // Passes the current SignUpsAmount, which may be null, as the format argument.
            get => L.Localize("AmountSignUpsNew", IntermediateSignUpsAmount);
        } 
            /// <summary>
            /// A SignUpsLeft value shows the free spots, while null shows the no-limit text. The
            /// detail model's open-request check also treats null as unlimited.
            /// </summary>
            public string MaxSignUps => IntermediateSignUpsLeft != null ? L.Localize("FreeSpotsSignUpRequestNew", IntermediateSignUpsLeft) : L.Localize("NoSignUpRequestLimit");
        /// <summary>
        /// Visible only when the amount has a value, so a null amount hides it and a value of 0
        /// shows it.
        /// </summary>
        public bool ShowAmountOfSignUps => SignUpsAmount != null;
        /// <summary>
        /// Choice is a nullable int, so null compares false with all three codes.
        /// </summary>
        public bool ChoiceIsYes => Choice == 1 ? true : false;
        public bool ChoiceIsNo => Choice == 2 ? true : false;
        public bool ChoiceIsMaybe => Choice == 3 ? true : false;

        public int? IntermediateChoice 
        {
            get => Choice;
            set
            {
                Choice = value;
                // Raises the inherited name Choice, not IntermediateChoice, so bindings on Choice
                // and on the three flags re-read.
                OnPropertyChanged(nameof(Choice));
                OnPropertyChanged(nameof(ChoiceIsYes));
                OnPropertyChanged(nameof(ChoiceIsNo));
                OnPropertyChanged(nameof(ChoiceIsMaybe));
            }
        }

        public bool IntermediateMaximumReachedDuringSignUp 
        {
            get => MaximumReachedDuringSignUp;
            set
            {
                // The two texts are also announced so bindings re-read them with the latest
                // values.
                MaximumReachedDuringSignUp = value;
                OnPropertyChanged(nameof(MaximumReachedDuringSignUp));
                OnPropertyChanged(nameof(MaxSignUps));
                OnPropertyChanged(nameof(AmountOfSignUps));
            }
        }

        public int? IntermediateSignUpsLeft 
        {
            get => SignUpsLeft;
            set
            {
                SignUpsLeft = value;
                // SignUpsLeft decides whether MaxSignUps shows a count or the no-limit text, so
                // that text is refreshed as well.
                OnPropertyChanged(nameof(SignUpsLeft));
                OnPropertyChanged(nameof(MaxSignUps));
                OnPropertyChanged(nameof(AmountOfSignUps));
            }
        }

        public int? IntermediateSignUpsAmount 
        {
            get => SignUpsAmount;
            set
            {
                SignUpsAmount = value;
                OnPropertyChanged(nameof(SignUpsAmount));
                OnPropertyChanged(nameof(MaxSignUps));
                OnPropertyChanged(nameof(AmountOfSignUps));
                // ShowAmountOfSignUps depends on whether the amount is null, so it is announced
                // together with the texts.
                OnPropertyChanged(nameof(ShowAmountOfSignUps));
            }
        }


        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
