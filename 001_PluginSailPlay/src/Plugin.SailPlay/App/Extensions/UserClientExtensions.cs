/*
 * Records the start of a check-in as a per-phone custom variable on the user client. Start writes
 * the current UTC time in round-trip "O" format, and stop overwrites the same key with an empty
 * string.
 */
using System;
using System.Globalization;
using Clients.SailPlay.Interfaces;

namespace Plugin.SailPlay.App.Extensions
{
    public static class UserClientExtensions
    {
        private const string CheckinStartKey = "check-in start";

        public static void CheckinStart(this IUserClient userClient, string phone)
            => userClient.AddCustomVar(phone, CheckinStartKey, DateTimeOffset.UtcNow.ToString("O", CultureInfo.InvariantCulture));

        public static void CheckinStop(this IUserClient userClient, string phone)
            => userClient.AddCustomVar(phone, CheckinStartKey, string.Empty);
    }
}
