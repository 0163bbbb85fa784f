using Abp.AutoMapper;
using System.ComponentModel;
using Ralvavik.Belnetix.MultiTenancy.Dto;

namespace Ralvavik.Belnetix.Models.Tenants
{
    /// <summary>
    /// Tenant edit DTO made bindable; it declares no properties of its own, so nothing in this
    /// class calls RaisePropertyChanged.
    /// </summary>
    [AutoMapFrom(typeof(TenantEditDto))]
    public class TenantEditModel : TenantEditDto, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
