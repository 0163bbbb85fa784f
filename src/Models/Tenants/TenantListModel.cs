using Abp.AutoMapper;
using System.ComponentModel;
using Ralvavik.Belnetix.MultiTenancy.Dto;

namespace Ralvavik.Belnetix.Models.Tenants
{
    /// <summary>
    /// Tenant list DTO made bindable and mappable to TenantEditDto and CreateTenantInput; it adds
    /// no properties, so its notification helper is not called here.
    /// </summary>
    [AutoMapFrom(typeof(TenantListDto))]
    [AutoMapTo(typeof(TenantEditDto), typeof(CreateTenantInput))]
    public class TenantListModel : TenantListDto, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
