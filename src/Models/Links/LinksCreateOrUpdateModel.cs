/*
 * Gives the link create-or-update record change notification so it can be bound. No property here
 * raises it; it only adds the event and a helper.
 */
using Abp.AutoMapper;
using Ralvavik.Belnetix.Links;
using FFImageLoading.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Ralvavik.Belnetix.Helpers;

namespace Ralvavik.Belnetix.Models.Links
{
    [AutoMapFrom(typeof(CreateOrUpdateLinkDto))]
    public class LinksCreateOrUpdateModel : CreateOrUpdateLinkDto, INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
