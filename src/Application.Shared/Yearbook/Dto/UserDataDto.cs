/*
 * Carries one AccessToken string and nothing else.
 */
namespace Ralvavik.Belnetix.Yearbook.Dto
{
    public class UserDataDto
    {
        public string AccessToken { get; set; }
    }
}
