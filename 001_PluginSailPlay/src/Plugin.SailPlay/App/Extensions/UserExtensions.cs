/*
 * Reads the roles of an iiko user through the operation service held in PluginContext.
 */
using System.Collections.Generic;
using Resto.Front.Api.Data.Security;

namespace Plugin.SailPlay.App.Extensions
{
    public static class UserExtensions
    {
        /// <summary>Роли пользователя iiko</summary>
        public static IReadOnlyList<IRole> GetUserRoles(this IUser user)
            => PluginContext.Operations.GetUserRoles(user);
    }
}
