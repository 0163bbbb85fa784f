namespace Ralvavik.Belnetix.FlashMessages.Dto
{
    /// <summary>
    /// A message the school shows once, over the timeline.
    /// </summary>
    public class FlashMessageDto
    {
        public string Title { get; set; }

        public string Content { get; set; }
    }
}
