namespace Ralvavik.Belnetix.Constants.Enums
{
    /// <summary>
    /// A carer's answer to a sign-up request, sent as its int value.
    /// </summary>
    public enum Choice
    {
        Accepted = 1,
        Refused = 2,
        Waiting = 3
    }
}
