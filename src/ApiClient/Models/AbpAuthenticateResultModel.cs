/*
 * The server's sign-in answer: the bearer token with its lifetime in seconds, a refresh token with
 * an absolute expiry, and whether the user must reset the password first.
 */
using System;

namespace Ralvavik.Belnetix.ApiClient.Models
{
    public class AbpAuthenticateResultModel
    {
        public string AccessToken { get; set; }

        public int ExpireInSeconds { get; set; }

        public string RefreshToken { get; set; }

        public DateTime RefreshTokenExpireDate { get; set; }

        public bool ShouldResetPassword { get; set; }

        public string PasswordResetCode { get; set; }

        public long UserId { get; set; }
    }
}
