/*
 * Presents a yes/no privacy question as two bound radio options over one Selected value. Setting
 * an option true writes Selected, and setting it false leaves Selected alone. Either way both
 * options are raised, so the paired control refreshes.
 */
using Abp.AutoMapper;
using Ralvavik.Belnetix.PrivacySettings.Dto;
using System.ComponentModel;

namespace Ralvavik.Belnetix.Models.PrivacySettings
{
    [AutoMap(typeof(UserPrivacySettingsDto))]
    public class PrivacySettingsModel : UserPrivacySettingsDto, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsYesSelected
        {
            // An option reads true only when Selected equals its value, so until something is
            // chosen neither can be true.
            get => Selected == true;
            set
            {
                // Only true is written, because clearing one radio option must not pick the other
                // or erase the answer.
                if (value)
                {
                    Selected = true;
                }

                // Both names are raised because the two options always depend on the same Selected
                // value.
                RaisePropertyChanged(nameof(IsYesSelected));
                RaisePropertyChanged(nameof(IsNoSelected));
            }
        }

        public bool IsNoSelected
        {
            get => Selected == false;
            set
            {
                if (value)
                {
                    Selected = false;
                }

                RaisePropertyChanged(nameof(IsYesSelected));
                RaisePropertyChanged(nameof(IsNoSelected));
            }
        }

        /// <summary>
        /// This flags the one question type that the view treats differently.
        /// </summary>
        public bool IsSchoolWappsPrivacyQuestion => PrivacyQuestionType == PrivacyQuestionType.SchoolWapps;

        protected void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
