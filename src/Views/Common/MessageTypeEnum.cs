namespace Ralvavik.Belnetix.Views.Common
{
    /// <summary>
    /// Which text SuccessfulRegistration shows.
    /// </summary>
    public enum MessageTypeEnum
    {
        ConfirmEmail,
        ConfirmEmailWithActivationPending,
        Custom
    }
}
