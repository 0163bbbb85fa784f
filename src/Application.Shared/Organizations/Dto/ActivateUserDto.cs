namespace Ralvavik.Belnetix.Organizations.Dto
{
    /// <summary>
    /// The user (and for a new organization, the tenant) just created.
    /// </summary>
    public class ActivateUserDto
    {
        public long UserId { get; set; }

        public int TenantId { get; set; }
    }
}
