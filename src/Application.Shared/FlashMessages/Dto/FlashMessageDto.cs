namespace Ralvavik.Belnetix.FlashMessages.Dto
{
    public class FlashMessageDto
    {
    }
}
