/*
 * Turns the notification service's UserSessionChanged lists into separate per-user open and close
 * events, emitted only when a user's session state actually flips. The constructor snapshots each
 * known user's IsSessionOpen into a dictionary and subscribes to UserSessionChanged. Each incoming
 * user is compared with its stored state; on a change the state is updated and the matching
 * subject fires. Consumers subscribe through UserSessionOpening and UserSessionClosing, which
 * expose the subjects only as observables. Dispose ends the subscription and disposes both
 * subjects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using Serilog;

namespace Plugin.SailPlay.App.Services
{
    public sealed class UserSessionNotificationService : IUserSessionNotificationService
    {
        private readonly INotificationService _notificationService;
        private readonly IOperationService _operationService;
        private readonly ILogger _logger;
        private readonly CompositeDisposable _disposable;
        private readonly Subject<IUser> _userSessionOpenSubject;
        private readonly Subject<IUser> _userSessionClosedSubject;
        /// <summary>
        /// Last known session state per user id, seeded in the constructor and updated only in
        /// UserSessionChanged.
        /// </summary>
        private readonly Dictionary<Guid, bool> _userSessions;

        public IObservable<IUser> UserSessionOpening => _userSessionOpenSubject.AsObservable();

        public IObservable<IUser> UserSessionClosing => _userSessionClosedSubject.AsObservable();

        public UserSessionNotificationService(INotificationService notificationService,
            IOperationService operationService,
            ILogger logger)
        {
            _notificationService = notificationService;
            _operationService = operationService;
            _logger = logger;

            _userSessions = _operationService.GetUsers()
                .ToDictionary(x => x.Id,
                    x => x.IsSessionOpen);

            _userSessionOpenSubject = new Subject<IUser>();

            _userSessionClosedSubject = new Subject<IUser>();

            _disposable = new CompositeDisposable
            {
                _notificationService.UserSessionChanged
                    .Subscribe(UserSessionChanged),
                _userSessionOpenSubject,
                _userSessionClosedSubject
            };
        }

        private void UserSessionChanged(IReadOnlyList<IUser> users)
        {
            _logger.Debug("Отработал UserSessionChanged для списка: {@Users}", users.Select(x => new {Name = x.Name, Code = x.Code}));
            
            // The whole loop sits inside one try, so an exception for one user skips the remaining
            // users in that list.
            try
            {
                foreach (var user in users)
                {
                    // A user missing from the snapshot is stored with the opposite of its reported
                    // state, so it always counts as a change: a new user reported open is stored
                    // as closed, takes the open branch and fires UserSessionOpening.
                    if (!_userSessions.TryGetValue(user.Id, out var value))
                    {
                        _userSessions.Add(user.Id, !user.IsSessionOpen);
                        value = !user.IsSessionOpen;
                        _logger.Warning("Был добавлен новый пользователь: {Name} {Code}", user.Name, user.Code);
                    }

                    if (user.IsSessionOpen)
                    {
                        // A user reported open whose stored state is already open is only logged,
                        // with no event and no dictionary change; the closed case below mirrors
                        // this.
                        if (value)
                        {
                            _logger.Warning("Зафиксирован случай, что UserSessionChanged отработал без изменения параметра IsSessionOpen (открытие смены)");
                        }
                        else
                        {
                            _userSessions[user.Id] = user.IsSessionOpen;
                            _userSessionOpenSubject.OnNext(user);
                        }
                    }
                    else if(!value)
                    {
                        _logger.Warning("Зафиксирован случай, что UserSessionChanged отработал без изменения параметра IsSessionOpen (закрытие смены)");
                    }
                    else
                    {
                        _userSessions[user.Id] = user.IsSessionOpen;
                        _userSessionClosedSubject.OnNext(user);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An error occurred while handling the UserSessionChanged event: {ErrorMessage}", ex.Message);
            }
        }

        public void Dispose()
        {
            _disposable?.Dispose();
        }
    }
}
