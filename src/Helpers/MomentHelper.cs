using System;

namespace Ralvavik.Belnetix.Helpers
{
    /// <summary>
    /// Relative times in the manner of moment.js's fromNow, in Dutch like the app's own texts.
    /// </summary>
    public static class MomentHelper
    {
        /// <summary>
        /// "3 dagen geleden", or "3 dagen" when withoutSuffix is set. A date without a kind is
        /// taken as UTC, the server's time.
        /// </summary>
        public static string FromNow(DateTime dateTime, bool withoutSuffix)
        {
            var utc = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            var span = DateTime.UtcNow - utc;
            var isFuture = span < TimeSpan.Zero;
            var text = Describe(span.Duration());

            if (withoutSuffix)
            {
                return text;
            }

            return isFuture ? "over " + text : text + " geleden";
        }

        /// <summary>
        /// moment.js's thresholds: under 45 seconds, 45 minutes, 22 hours, 26 days, 320 days.
        /// </summary>
        private static string Describe(TimeSpan span)
        {
            var seconds = Math.Round(span.TotalSeconds);
            var minutes = Math.Round(span.TotalMinutes);
            var hours = Math.Round(span.TotalHours);
            var days = Math.Round(span.TotalDays);

            if (seconds < 45) return "een paar seconden";
            if (seconds < 90) return "één minuut";
            if (minutes < 45) return minutes + " minuten";
            if (minutes < 90) return "één uur";
            if (hours < 22) return hours + " uur";
            if (hours < 36) return "één dag";
            if (days < 26) return days + " dagen";
            if (days < 45) return "één maand";
            if (days < 320) return Math.Round(days / 30.4) + " maanden";
            if (days < 548) return "één jaar";
            return Math.Round(days / 365.25) + " jaar";
        }
    }
}
