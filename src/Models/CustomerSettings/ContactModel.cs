/*
 * Adds derived address lines and visibility flags to a tenant's contact record for display. None
 * of these values raises a notification, so they are meant to be read once after mapping.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Abp.AutoMapper;
using Ralvavik.Belnetix.CustomerSettings;
using Ralvavik.Belnetix.Localization;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.Models.CustomerSettings
{
    [AutoMapFrom(typeof(TenantContactInformationDto))]
    public class ContactModel : TenantContactInformationDto, INotifyPropertyChanged{
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// A missing part leaves a stray space, so an empty HouseNumber gives "Street ".
        /// </summary>
        public string StreetAndHouseNumber => Street + " " + HouseNumber;
        /// <summary>
        /// Two spaces separate zipcode and city.
        /// </summary>
        public string ZipcodeAndCity => Zipcode + "  " + City;
        /// <summary>
        /// Whitespace-only values count as absent, so the row stays hidden.
        /// </summary>
        public bool HasPhoneNumber => !string.IsNullOrWhiteSpace(PhoneNumber);
        public bool HasWebsite => !string.IsNullOrWhiteSpace(Website);
        public bool HasEmail => !string.IsNullOrWhiteSpace(Email);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
