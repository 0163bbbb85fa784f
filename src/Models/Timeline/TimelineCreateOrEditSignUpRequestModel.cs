/*
 * Bindable form model for creating or editing a sign-up request, mapped both from and to
 * SignUpRequestDto. It overrides Request and Share so they raise notifications. It exposes
 * MaximumSignUps as text and builds read-only localized summaries from these values.
 */
using Abp.AutoMapper;
using Abp.Extensions;
using System;
using System.ComponentModel;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using Ralvavik.Belnetix.Helpers;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Timeline.Dto;

namespace Ralvavik.Belnetix.Models.Timeline
{
    [AutoMapFrom(typeof(SignUpRequestDto))]
    [AutoMapTo(typeof(SignUpRequestDto))]
    public class TimelineCreateOrEditSignUpRequestModel : SignUpRequestDto, INotifyPropertyChanged
    {
        public int? Index { get; set; }
        /// <summary>
        /// A null MaximumSignUps gives an empty string from the nullable's ToString, so this
        /// reports no limit.
        /// </summary>
        public bool NoLimitMaximumSignUps { get => MaximumSignUpsString.IsNullOrWhiteSpace(); }
        public override string Request
        {
            get => base.Request;
            set
            {
                base.Request = value;
                OnPropertyChanged("Request");
            }
        }
        public string MaximumSignUpsString { 
            get => base.MaximumSignUps.ToString();
            set
            {
                // A parsable value such as "25" stores 25 and notifies. An empty or null value
                // clears the limit without notifying. Other text, such as "abc" or " ", leaves the
                // stored number unchanged.
                if(int.TryParse(value, out var maxNoSignUps))
                {
                    base.MaximumSignUps = maxNoSignUps;
                    OnPropertyChanged("MaximumSignUpsString");
                }
                if (string.IsNullOrEmpty(value))
                {
                    base.MaximumSignUps = null;
                }
            }
        }
        /// <summary>
        /// With no limit this gives the SignUpRequestNoLimit text; a maximum of 25 passes "25" into
        /// MaximumNumberOfRegistrationsNumber. Neither summary raises a notification of its own.
        /// </summary>
        public string RequestMaxSignUps { get => NoLimitMaximumSignUps ? L.Localize("SignUpRequestNoLimit") : L.Localize("MaximumNumberOfRegistrationsNumber", MaximumSignUpsString);  }
        public string RequestShare { get => L.Localize(Share ? "ShareSignUpStatus" : "DontShareSignUpStatus"); }
        public override bool Share
        {
            get => base.Share;
            set
            {
                base.Share = value;
                OnPropertyChanged("Share");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
