/*
 * Turns a phone number string into the key–value pair that identifies a SailPlay guest by phone.
 */
using System.Collections.Generic;
using Clients.SailPlay.Params;

namespace Plugin.SailPlay.App.Extensions
{
    public static class UserIdExtensions
    {
        /// <summary>Идентификатор гостя SailPlay по номеру телефона</summary>
        public static KeyValuePair<UserIdParam, object> AsUserId(this string phone)
            => new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, phone);
    }
}
