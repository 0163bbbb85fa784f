/*
 * Data contracts for absence reporting. They cover the children and teacher groups to pick
 * students from, listed absences, the paged filter for that list, and the request that reports one
 * absence for one or more students.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Abp.Application.Services.Dto;

namespace Ralvavik.Belnetix.AbsenceReporter.Dto
{
    public class AbsenceReporterChildDto : EntityDto<long>
    {
        public string Name { get; set; }
    }

    public class AbsenceReporterGroupDto
    {
        public string Name { get; set; }

        /// <summary>
        /// Each group carries its own students, so students are picked per group.
        /// </summary>
        public List<AbsenceReporterChildDto> Students { get; set; }
    }

    public class AbsenceReporterAbsenceDto : EntityDto<long>
    {
        public string StudentFullName { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// In UTC.
        /// </summary>
        public DateTime AbsenceStartDate { get; set; }
    }

    /// <summary>
    /// Adds optional filters to the paging request; GroupId and SchoolyearId are nullable so they
    /// can be left unset.
    /// </summary>
    public class GetAbsenceInputDto : PagedResultRequestDto
    {
        public bool IsRequestFromCarer { get; set; }

        public long? GroupId { get; set; }

        public long? SchoolyearId { get; set; }

        public string SearchStudentText { get; set; }
    }

    public class CreateAbsenceDto
    {
        public string Description { get; set; }

        /// <summary>
        /// In UTC.
        /// </summary>
        public DateTime AbsenceStartDate { get; set; }

        /// <summary>
        /// MinLength(1) makes validation reject an empty list with the given message; this
        /// attribute does not count a null list as too short.
        /// </summary>
        [MinLength(1, ErrorMessage = "Choose who is absent.")]
        public List<long> StudentIds { get; set; }
    }
}
