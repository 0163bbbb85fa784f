/*
 * Request and response contracts for account actions: checking a tenancy name, emailing reset or
 * school codes, activating an email address, and resetting a password.
 */
namespace Ralvavik.Belnetix.Authorization.Accounts.Dto
{
    /// <summary>
    /// The result of a tenancy-name check, returned in IsTenantAvailableOutput.State.
    /// </summary>
    public enum TenantAvailabilityState
    {
        Available,
        InActive,
        NotFound
    }

    public class IsTenantAvailableInput
    {
        public string TenancyName { get; set; }
    }

    public class IsTenantAvailableOutput
    {
        public TenantAvailabilityState State { get; set; }

        /// <summary>
        /// Nullable, so the output can carry a state without any tenant id.
        /// </summary>
        public int? TenantId { get; set; }

        public string Name { get; set; }
    }

    public class SendPasswordResetCodeInput
    {
        public string EmailAddress { get; set; }

        public string TenantName { get; set; }
    }

    public class SendSchoolCodesInput
    {
        public string EmailAddress { get; set; }
    }

    /// <summary>
    /// <c>c</c> is the confirmation code from the link's query string, under the same name.
    /// </summary>
    public class ActivateEmailInput
    {
        public string c { get; set; }
    }

    public class ResetPasswordInput
    {
        public long UserId { get; set; }

        public string ResetCode { get; set; }

        public string Password { get; set; }
    }

    /// <summary>
    /// Returned after a reset: the account's email address and its nullable tenant id.
    /// </summary>
    public class ResetPasswordOutput
    {
        public string EmailAddress { get; set; }

        public int? TenantId { get; set; }
    }
}
