namespace Ralvavik.Belnetix.Dto
{
    /// <summary>
    /// The current user's roles, for screens that differ for carers and teachers.
    /// </summary>
    public class CheckRoleOutputDto
    {
        public bool IsCarer { get; set; }

        public bool IsTeacher { get; set; }
    }
}
