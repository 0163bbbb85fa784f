/*
 * Shared constants; refresh tokens expire after 365 days.
 */
using System;

namespace Ralvavik.Belnetix
{
    public static class AppConsts
    {
        public static readonly TimeSpan RefreshTokenExpiration = TimeSpan.FromDays(365);
    }
}
