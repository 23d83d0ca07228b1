using System;
using Resto.Front.Api.Data.Security;

namespace Plugin.SailPlay.App.Services
{
    /// <summary>
    /// Оповещение о старте или окончании сессии пользователя
    /// </summary>
    public interface IUserSessionNotificationService
    {
        /// <summary>
        /// Emits the user whose session is opening.
        /// </summary>
        IObservable<IUser> UserSessionOpening { get; }
        /// <summary>
        /// Emits the user whose session is closing.
        /// </summary>
        IObservable<IUser> UserSessionClosing { get; }
    }
}
