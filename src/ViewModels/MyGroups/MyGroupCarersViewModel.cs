/*
 * Shows one student's carers: InitializeAsync copies the full name and carer names of a
 * TeacherGroupsStudentsOutputDto into bindable properties.
 */
using MvvmHelpers;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ralvavik.Belnetix.MyGroups.Dto;
using Ralvavik.Belnetix.ViewModels.Base;

namespace Ralvavik.Belnetix.ViewModels.MyGroups
{
    public class MyGroupCarersViewModel : XamarinViewModel
    {        
        private string _studentName;
        public string StudentName { get => _studentName; set => SetProperty(ref _studentName, value); }

        public List<string> Carers { get => _carers; set => SetProperty(ref _carers, value); }

        public override Task InitializeAsync(object input)
        {
            // Any other input type throws InvalidCastException, and a null input causes a
            // NullReferenceException on the next line.
            var teacherGroupsStudentsOutput = (TeacherGroupsStudentsOutputDto)input;
            StudentName = teacherGroupsStudentsOutput.FullName;
            // The DTO's list reference is assigned directly, not copied.
            Carers = teacherGroupsStudentsOutput.CarerNames;
            return Task.CompletedTask;
        }

        private List<string> _carers = new List<string>();                        
    }
}
